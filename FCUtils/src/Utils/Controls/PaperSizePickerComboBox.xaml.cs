/*
 * A combo box user control whose drop-down lets the user pick a paper size in one of three ways: a
 * default size, a standard format from a list, or a custom width and height. The chosen size is
 * held as a Paper.PD in inches in the PaperSize dependency property, and the edit boxes show it
 * converted to the selected Unit. Template parts are looked up on Loaded, and the PaperSize setter
 * only refreshes them once they exist. While the popup is open, radio clicks change PaperSize
 * right away. On close, Popup_Closed either builds the final value from the checked radio button
 * and raises ValueChanged when the ok flag is set, or restores the value saved in Popup_Opened.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using Path = System.IO.Path;
using Utils.Localization;
using System.Globalization;

namespace Utils.Controls
{
	public partial class PaperSizePickerComboBox : UserControl, INotifyPropertyChanged
	{
        private ComboBoxPickerHelper cbp = new ComboBoxPickerHelper();

        /// <summary>
        /// Template parts of PaperSizePickerCombo, null until UserControl_Loaded fills them; the
        /// PaperSize setter and FillPaperFormats check for null so they can run before that.
        /// </summary>
        private TextBox PaperWidth_edt;
        private TextBox PaperHeight_edt;
        private RadioButton Default_rbt;
        private RadioButton Standard_rbt;
        private RadioButton Custom_rbt;
        private ComboBox PaperFormats_cbx;
        private ComboBox Unit_cbx;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public PaperSizePickerComboBox()
		{
			InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
            // The template parts only exist once the template is applied, so these lookups run on
            // Loaded and not in the constructor. FindName fails if a part is renamed in the XAML.
            // A later Loaded (the control hidden and shown again) finds them set up already.
            if (PaperFormats_cbx != null) return;
            cbp.Set(PaperSizePickerCombo, "Popup", "DropDown");
            PaperWidth_edt = PaperSizePickerCombo.Template.FindName("PaperWidth_edt", PaperSizePickerCombo) as TextBox;
            PaperHeight_edt = PaperSizePickerCombo.Template.FindName("PaperHeight_edt", PaperSizePickerCombo) as TextBox;
            Default_rbt = PaperSizePickerCombo.Template.FindName("Default_rbt", PaperSizePickerCombo) as RadioButton;
            Standard_rbt = PaperSizePickerCombo.Template.FindName("Standard_rbt", PaperSizePickerCombo) as RadioButton;
            Custom_rbt = PaperSizePickerCombo.Template.FindName("Custom_rbt", PaperSizePickerCombo) as RadioButton;
            PaperFormats_cbx = PaperSizePickerCombo.Template.FindName("PaperFormats_cbx", PaperSizePickerCombo) as ComboBox;
            // Lists each Paper.pd entry whose format sorts before Custom in the enum, and
            // preselects A4 so the Standard choice has a selection even when PaperSize is not a
            // standard format.
            foreach (Paper.PD pd in Paper.pd)
            {
                if (pd.format < Paper.Format.Custom)
                {
                    PaperFormats_cbx.Items.Add(pd);
                    if (pd.format == Paper.Format.A4) PaperFormats_cbx.SelectedValue = pd;
                }
            }
            Unit_cbx = PaperSizePickerCombo.Template.FindName("Unit_cbx", PaperSizePickerCombo) as ComboBox;
            // The unit box is set before its handler is attached, so this first selection does not
            // run Unit_cbx_SelectionChanged.
            Unit_cbx.SelectedValue = Measurement.GetShortName(Unit);
            Unit_cbx.SelectionChanged += Unit_cbx_SelectionChanged;
            // Reassigning the current value fills the edit boxes and the format selection from it,
            // and refreshes the radio button flags.
            PaperSize = PaperSize;
		}

        /// <summary>
        /// The change callback sends every new value through the CLR setter. When the setter starts
        /// the change itself, its body runs twice: SetValue fires the callback, whose nested
        /// SetValue sees an equal value and stops, and then the outer call finishes.
        /// </summary>
        public static readonly DependencyProperty PaperSizeProperty = DependencyProperty.Register("PaperSize", typeof(Paper.PD), typeof(PaperSizePickerComboBox), new UIPropertyMetadata(null, (d, e) => ((PaperSizePickerComboBox)d).PaperSize = (Paper.PD)e.NewValue));
        // A change through a binding goes through the setter too, by the callback above.
        public Paper.PD PaperSize
        {
            get { return (Paper.PD)GetValue(PaperSizeProperty); }
            set
            {
                SetValue(PaperSizeProperty, value);
                // Text is what the closed combo box shows; a null size shows as an empty string.
                Text = value?.ToString() ?? "";
                // A null size is stored, but the dialog fields keep their previous contents.
                // Before Loaded the fields do not exist yet; Loaded runs this setter again.
                if (value == null || PaperFormats_cbx == null) return;
                // For Default the passed object itself is changed to -1 by -1 inches, which
                // FillPaperFormats then shows as "-1" in both fields.
                if (value.format == Paper.Format.Default)
                    value.inchX = value.inchY = -1;
                else if (value.format != Paper.Format.Custom)
                    foreach (Paper.PD item in PaperFormats_cbx.Items)
                        if (item.format == value.format)
                        {
                            PaperFormats_cbx.SelectedValue = item;
                            break;
                        }
                FillPaperFormats(value);
                // An empty property name tells bindings that all properties changed, so
                // DefaultChecked, StandardChecked and CustomChecked are read again.
                OnPropertyChanged("");
            }
        }

        public static readonly DependencyProperty DefaultPaperSizeProperty = DependencyProperty.Register("DefaultPaperSize", typeof(Paper.PD), typeof(PaperSizePickerComboBox), new UIPropertyMetadata(null));
        public Paper.PD DefaultPaperSize
        {
            get { return (Paper.PD)GetValue(DefaultPaperSizeProperty); }
            set { SetValue(DefaultPaperSizeProperty, value); }
        }

        /// <summary>
        /// Unit only affects display and the reading of the edit boxes; PaperSize values are kept
        /// in inches. The default is Millimeter.
        /// </summary>
        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(Measurement.Unit), typeof(PaperSizePickerComboBox), new UIPropertyMetadata(Measurement.Unit.Millimeter));
        public Measurement.Unit Unit
        {
            get { return (Measurement.Unit)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public static readonly DependencyProperty DefaultRbtVisibilityProperty = DependencyProperty.Register("DefaultRbtVisibility", typeof(Visibility), typeof(PaperSizePickerComboBox), new UIPropertyMetadata(Visibility.Visible));
        public Visibility DefaultRbtVisibility
        {
            get { return (Visibility)GetValue(DefaultRbtVisibilityProperty); }
            set { SetValue(DefaultRbtVisibilityProperty, value); }
        }

        /// <summary>
        /// Copies the current brush values into the control's resources under NormalBorder,
        /// NormalBackground and NormalGlyph; a brush set later is not copied until the template is
        /// applied again.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Resources["NormalBorder"] = ComboBox_Static_Border;
            Resources["NormalBackground"] = ComboBox_Static_Background;
            Resources["NormalGlyph"] = ComboBox_Static_Glyph;
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(PaperSizePickerComboBox), new UIPropertyMetadata(""));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty ComboBox_Static_BorderProperty = DependencyProperty.Register("ComboBox_Static_Border", typeof(SolidColorBrush), typeof(PaperSizePickerComboBox), new PropertyMetadata(new SolidColorBrush(Func.ToColor(0xFFACACAC))));
        public SolidColorBrush ComboBox_Static_Border
        {
            get { return (SolidColorBrush)GetValue(ComboBox_Static_BorderProperty); }
            set { SetValue(ComboBox_Static_BorderProperty, value); }
        }

        public static readonly DependencyProperty ComboBox_Static_GlyphProperty = DependencyProperty.Register("ComboBox_Static_Glyph", typeof(SolidColorBrush), typeof(PaperSizePickerComboBox), new PropertyMetadata(new SolidColorBrush(Func.ToColor(0xFF606060))));
        public SolidColorBrush ComboBox_Static_Glyph
        {
            get { return (SolidColorBrush)GetValue(ComboBox_Static_GlyphProperty); }
            set { SetValue(ComboBox_Static_GlyphProperty, value); }
        }

        public static readonly DependencyProperty ComboBox_Static_BackgroundProperty = DependencyProperty.Register("ComboBox_Static_Background", typeof(LinearGradientBrush), typeof(PaperSizePickerComboBox), new PropertyMetadata(new LinearGradientBrush(Func.ToColor(0xFFF0F0F0), Func.ToColor(0xFFE5E5E5), new Point(0, 1), new Point(0, 0))));
        public LinearGradientBrush ComboBox_Static_Background
        {
            get { return (LinearGradientBrush)GetValue(ComboBox_Static_BackgroundProperty); }
            set { SetValue(ComboBox_Static_BackgroundProperty, value); }
        }

        public static readonly DependencyProperty ValueChangedProperty = DependencyProperty.Register("ValueChanged", typeof(RoutedEventHandler), typeof(PaperSizePickerComboBox), new PropertyMetadata());
        public RoutedEventHandler ValueChanged
        {
            get
            {
                return (RoutedEventHandler)GetValue(ValueChangedProperty);
            }
            // Assigning adds the handler to those already stored instead of replacing them, like
            // an event subscription; assigning null leaves the existing handlers in place.
            set
            {
                if (ValueChanged == null)
                    SetValue(ValueChangedProperty, value);
                else
                    SetValue(ValueChangedProperty, ValueChanged + value);
            }
        }

        /// <summary>
        /// The size is saved on opening because radio clicks change PaperSize at once, and a close
        /// without OK must put it back; ok is cleared so that only an OK action during this opening
        /// commits.
        /// </summary>
        private void Popup_Opened(object sender, EventArgs e)
        {
            ok = false;
            _s_PaperSize = PaperSize;
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            // On OK the final value is built again from the checked radio button. If none is
            // checked, or Standard has no selection, pd stays null and PaperSize becomes null.
            if (ok)
            {
                Paper.PD pd = null;
                if (Default_rbt.IsChecked == true)
                {
                    // A clone is taken, so marking it Default, and the setter then setting its
                    // inches to -1, leaves the region's default object unchanged.
                    pd = Paper.GetDefaultPaperForRegion().Clone();
                    pd.format = Paper.Format.Default;
                }
                else if (Standard_rbt.IsChecked == true)
                {
                    Paper.PD c = PaperFormats_cbx.SelectedValue as Paper.PD;
                    if (c != null) pd = c.Clone();
                }
                else if (Custom_rbt.IsChecked == true)
                {
                    // Example: a width field showing "210 mm" is read by GetDecimal as 210 and
                    // then converted from millimetres to inches.
                    pd = new Paper.PD(Paper.Format.Custom, GetDecimal(PaperWidth_edt.Text), GetDecimal(PaperHeight_edt.Text));
                    if (Unit != Measurement.Unit.Inch)
                    {
                        pd.inchX = Measurement.Convert(0, Unit, pd.inchX, Measurement.Unit.Inch);
                        pd.inchY = Measurement.Convert(0, Unit, pd.inchY, Measurement.Unit.Inch);
                    }
                }

                PaperSize = pd;
                // Handlers get the sender and null event args, and run only on an OK close.
                if (ValueChanged != null) ValueChanged(sender, null);
            }
            else
                PaperSize = _s_PaperSize;
        }

        /// <summary>
        /// Both fields live for one opening of the popup: Popup_Opened sets them, the OK button or
        /// the key handler sets ok, and Popup_Closed reads them.
        /// </summary>
        private Paper.PD _s_PaperSize;
        private bool ok = false;

        private void Ok_btn_Click(object sender, RoutedEventArgs e)
        {
            // ok must be set before the drop-down closes, because Popup_Closed reads it.
            ok = true;
            PaperSizePickerCombo.IsDropDownOpen = false;
        }

        private void Cancel_btn_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting ok, so unless a key press set it, Popup_Closed restores the
            // saved size.
            PaperSizePickerCombo.IsDropDownOpen = false;
        }

        private void Popup_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key press in the popup overwrites ok with the helper's result, so the last key
            // before closing decides whether Popup_Closed commits.
            ok = Func.EnterKeyTest_WillPopupBeClosed(sender, e);
        }

        /// <summary>
        /// The three flags are computed from PaperSize, and null counts as Default. The empty
        /// setters let two-way bindings write without effect.
        /// </summary>
        public bool DefaultChecked
        {
            get
            {
                Paper.PD pd = PaperSize;
                return (pd == null || pd.format == Paper.Format.Default);
            }
            set { }
        }

        public bool StandardChecked
        {
            get
            {
                Paper.PD pd = PaperSize;
                return (pd != null && pd.format != Paper.Format.Default && pd.format != Paper.Format.Custom);
            }
            set { }
        }

        public bool CustomChecked
        {
            get
            {
                Paper.PD pd = PaperSize;
                return (pd != null && pd.format == Paper.Format.Custom);
            }
            set { }
        }

        private void Default_rbt_Click(object sender, RoutedEventArgs e)
        {
            // Popup_Closed replaces this value on OK with a clone of the region's default marked
            // Default.
            PaperSize = new Paper.PD();
        }

        private void Standard_rbt_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection PaperSize stays unchanged. The list item itself is assigned
            // here; Popup_Closed stores a clone on OK.
            if (PaperFormats_cbx.SelectedValue != null)
                PaperSize = (Paper.PD)PaperFormats_cbx.SelectedValue;
        }

        private void Custom_rbt_Click(object sender, RoutedEventArgs e)
        {
            // Example: fields showing "-1" after Default give 1, because GetDecimal drops the
            // minus sign; with Unit Inch the numbers are used unconverted.
            decimal w = GetDecimal(PaperWidth_edt.Text);
            decimal h = GetDecimal(PaperHeight_edt.Text);
            if (Unit != Measurement.Unit.Inch)
            {
                w = Measurement.Convert(0, Unit, w, Measurement.Unit.Inch);
                h = Measurement.Convert(0, Unit, h, Measurement.Unit.Inch);
            }
            PaperSize = new Paper.PD { format = Paper.Format.Custom, inchX = w, inchY = h, name = "" };
        }

        /// <summary>
        /// Shows the newly selected entry's size in the edit boxes without changing PaperSize; that
        /// happens in Standard_rbt_Click or on OK.
        /// </summary>
        private void PaperFormats_cbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbx;
            Paper.PD pd;
            if ((cbx = sender as ComboBox) != null)
                if ((pd = cbx.SelectedValue as Paper.PD) != null)
                    FillPaperFormats(pd);
        }

        /// <summary>
        /// Writes pf's inches into the edit boxes in the current unit, followed by the unit's short
        /// name. GetDecimal later drops the name and reads back the same number.
        /// </summary>
        private void FillPaperFormats(Paper.PD pf)
        {
            if (pf == null || PaperWidth_edt == null || PaperHeight_edt == null) return;
            if (pf.format == Paper.Format.Default)
            {
                PaperWidth_edt.Text = "-1";
                PaperHeight_edt.Text = "-1";
            }
            else
            {
                // "0.##" rounds to at most two decimals without trailing zeros, so 21.0 gives "21"
                // and 29.7 gives "29.7". ToString uses the current culture, so a comma separator
                // is turned into a dot.
                PaperWidth_edt.Text = Measurement.Convert(0, Measurement.Unit.Inch, pf.inchX, Unit).ToString("0.##").Replace(',', '.') + " " + Measurement.GetShortName(Unit);
                PaperHeight_edt.Text = Measurement.Convert(0, Measurement.Unit.Inch, pf.inchY, Unit).ToString("0.##").Replace(',', '.') + " " + Measurement.GetShortName(Unit);
            }
        }

        /// <summary>
        /// Only the display changes: PaperSize stays in inches and the fields are refilled from it
        /// in the new unit, so numbers typed but not yet applied are replaced. Strings that
        /// ShortString2Unit does not know are ignored.
        /// </summary>
        private void Unit_cbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbx;
            if ((cbx = sender as ComboBox) != null)
            {
                string str;
                if ((str = cbx.SelectedValue as string) != null)
                {
                    Measurement.Unit? u = ShortString2Unit(str);
                    if (u.HasValue)
                    {
                        Unit = u.Value;
                        FillPaperFormats(PaperSize);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only digits, turns every comma or dot into a dot, and parses the result with the
        /// invariant culture. Example: "21,5 cm" becomes "21.5", which gives 21.5. Signs and
        /// letters are dropped, so "-1" gives 1. When parsing fails, as with "1.2.3" or empty text,
        /// TryParse leaves 0.
        /// </summary>
        internal static decimal GetDecimal(string str)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char ch in str) if (char.IsNumber(ch)) sb.Append(ch);
                else if (ch == ',' || ch == '.') sb.Append('.');
            decimal res;
            decimal.TryParse(sb.ToString(), NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out res);
            return res;
        }

        /// <summary>
        /// Exact, case-sensitive match of the unit box's strings; anything else gives null.
        /// </summary>
        internal static Measurement.Unit? ShortString2Unit(string str)
        {
            switch (str)
            {
                case "cm": return Measurement.Unit.Centimeter;
                case "mm": return Measurement.Unit.Millimeter;
                case "inch": return Measurement.Unit.Inch;
            }
            return null;
        }
	}
}
