/*
 * Lets a user edit text-watermark settings inside a combo box drop-down, and exposes each setting
 * as a dependency property. Once the control is loaded, it finds the editor parts in the combo box
 * template and fills the choice lists. Opening the popup snapshots every setting and loads the
 * spinners and unit lists. On close, if the OK flag is set, the editor values are copied into the
 * properties and ValueChanged is invoked; otherwise every property is rolled back from the
 * snapshot. The OK button and the key handler set that flag, and a macros button inserts
 * brace-wrapped tokens into the text box.
 */
using static Utils.Measurement;

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using TaskProcessor.Communicator;
using Utils;
using Utils.Localization;

namespace Utils.Controls
{
    /// <summary>
    /// UserControlWatermarkPickerComboBox.xaml 的交互逻辑
    /// </summary>
    public partial class WatermarkPickerComboBox : UserControl, INotifyPropertyChanged
    {
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Called from the rollback path of Popup_Closed after every property is restored, so
            // INotifyPropertyChanged listeners re-read them.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Defaults below are used until a binding or caller sets a value; the watermark starts
        /// with empty text, 12 size in Point_72i units, black on white, in the foreground.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(""));

        /// <summary>
        /// Font settings the rollback path restores alongside the placement settings; none of them
        /// is read back from an editor part in the commit path.
        /// </summary>
        public static readonly DependencyProperty FamilyProperty =
            DependencyProperty.Register("Family", typeof(string), typeof(WatermarkPickerComboBox), new UIPropertyMetadata("Arial"));

        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register("Size", typeof(int), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(12));

        /// <summary>
        /// Unit for Size. Its list offers Point_72i (1/72 inch) and Percent of document height.
        /// </summary>
        public static readonly DependencyProperty SizeUnitProperty =
            DependencyProperty.Register("SizeUnit", typeof(Measurement.Unit), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(Unit.Point_72i));

        public static readonly DependencyProperty BoldProperty =
            DependencyProperty.Register("Bold", typeof(bool), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty ItalicProperty =
            DependencyProperty.Register("Italic", typeof(bool), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty UnderlineProperty =
            DependencyProperty.Register("Underline", typeof(bool), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty TextColorProperty =
            DependencyProperty.Register("TextColor", typeof(SolidColorBrush), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 0, 0, 0))));

        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register("BackgroundColor", typeof(SolidColorBrush), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255))));

        /// <summary>
        /// Horizontal and vertical anchors. Their lists are filled from LocalizedEnums, and each
        /// entry's Tag holds the enum value.
        /// </summary>
        public static readonly DependencyProperty AlignXProperty =
            DependencyProperty.Register("AlignX", typeof(Position), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(Position.super));

        public static readonly DependencyProperty AlignYProperty =
            DependencyProperty.Register("AlignY", typeof(Position), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(Position.super));

        /// <summary>
        /// Offsets from the anchor, measured in the unit held by Unit, and edited through the
        /// OffsetX and OffsetY spinners.
        /// </summary>
        public static readonly DependencyProperty OffsetXProperty =
            DependencyProperty.Register("OffsetX", typeof(decimal), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(0.0M));

        public static readonly DependencyProperty OffsetYProperty =
            DependencyProperty.Register("OffsetY", typeof(decimal), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(0.0M));

        /// <summary>
        /// Unit for OffsetX and OffsetY, separate from SizeUnit. Its list offers Point_100i (1/100
        /// inch) and Percent of document width/height.
        /// </summary>
        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(Measurement.Unit), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(Unit.Percent));

        /// <summary>
        /// True places the watermark in front and false behind; the two ZOrder list entries carry
        /// these values as their Tag.
        /// </summary>
        public static readonly DependencyProperty ZOrderForegroundProperty =
            DependencyProperty.Register("ZOrderForeground", typeof(bool), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(true));

        public static readonly DependencyProperty IgnoreHardMarginsOnPageProperty =
            DependencyProperty.Register("IgnoreHardMarginsOnPage", typeof(bool), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty RotationAngleProperty =
            DependencyProperty.Register("RotationAngle", typeof(int), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(0));

        public static readonly DependencyProperty ForPrintingProperty =
            DependencyProperty.Register("ForPrinting", typeof(bool), typeof(WatermarkPickerComboBox), new UIPropertyMetadata(true));

        /// <summary>
        /// Registered without a default value, so it reads as null until something sets it.
        /// </summary>
        public static readonly DependencyProperty DefaultWatermarkProperty =
            DependencyProperty.Register("DefaultWatermark", typeof(Tp_TextWatermark), typeof(WatermarkPickerComboBox), new UIPropertyMetadata());

        /// <summary>
        /// CLR wrappers that only call GetValue and SetValue. Bindings and styles set the
        /// dependency properties directly and skip these accessors, so logic placed in them would
        /// not always run.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public string Family
        {
            get { return (string)GetValue(FamilyProperty); }
            set { SetValue(FamilyProperty, value); }
        }
        public int Size
        {
            get { return (int)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }
        public Measurement.Unit SizeUnit
        {
            get { return (Measurement.Unit)GetValue(SizeUnitProperty); }
            set { SetValue(SizeUnitProperty, value); }
        }
        public bool Bold
        {
            get { return (bool)GetValue(BoldProperty); }
            set { SetValue(BoldProperty, value); }
        }
        public bool Italic
        {
            get { return (bool)GetValue(ItalicProperty); }
            set { SetValue(ItalicProperty, value); }
        }
        public bool Underline
        {
            get { return (bool)GetValue(UnderlineProperty); }
            set { SetValue(UnderlineProperty, value); }
        }
        public SolidColorBrush TextColor
        {
            get { return (SolidColorBrush)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }
        public SolidColorBrush BackgroundColor
        {
            get { return (SolidColorBrush)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }
        public Position AlignX
        {
            get { return (Position)GetValue(AlignXProperty); }
            set { SetValue(AlignXProperty, value); }
        }
        public Position AlignY
        {
            get { return (Position)GetValue(AlignYProperty); }
            set { SetValue(AlignYProperty, value); }
        }
        public decimal OffsetX
        {
            get { return (decimal)GetValue(OffsetXProperty); }
            set { SetValue(OffsetXProperty, value); }
        }
        public decimal OffsetY
        {
            get { return (decimal)GetValue(OffsetYProperty); }
            set { SetValue(OffsetYProperty, value); }
        }
        public Measurement.Unit Unit
        {
            get { return (Measurement.Unit)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }
        public bool ZOrderForeground
        {
            get { return (bool)GetValue(ZOrderForegroundProperty); }
            set { SetValue(ZOrderForegroundProperty, value); }
        }
        public bool IgnoreHardMarginsOnPage
        {
            get { return (bool)GetValue(IgnoreHardMarginsOnPageProperty); }
            set { SetValue(IgnoreHardMarginsOnPageProperty, value); }
        }
        public int RotationAngle
        {
            get { return (int)GetValue(RotationAngleProperty); }
            set { SetValue(RotationAngleProperty, value); }
        }
        public bool ForPrinting
        {
            get { return (bool)GetValue(ForPrintingProperty); }
            set { SetValue(ForPrintingProperty, value); }
        }
        public Tp_TextWatermark DefaultWatermark
        {
            get { return (Tp_TextWatermark)GetValue(DefaultWatermarkProperty); }
            set { SetValue(DefaultWatermarkProperty, value); }
        }

        /// <summary>
        /// Editor parts found in the combo box template by name in UserControl_Loaded. They are
        /// null before that, and a part the template lacks stays null.
        /// </summary>
        private ComboBox SizeUnit_cbx;
        private ComboBox AlignX_cbx;
        private ComboBox AlignY_cbx;
        private ComboBox ZOrder_cbx;
        private ComboBox Unit_cbx;
        private TextBox Text_edt;
        private DecimalUpDown OffsetX_spn;
        private DecimalUpDown OffsetY_spn;
        private DecimalUpDown RotationAngle_spn;
        /// <summary>
        /// Decides whether closing the popup commits. Popup_Opened resets it to false, so closing
        /// by Cancel, by clicking away, or any other way that doesn't set it rolls back.
        /// </summary>
        private bool ok = false;
        /// <summary>
        /// Snapshot of all seventeen settings, taken on every opening and written back when the
        /// popup closes without OK.
        /// </summary>
        private string _s_text;
        private string _s_family;
        private int _s_size;
        private int _s_rotationAngle;
        private Measurement.Unit _s_sizeUnit;
        private Measurement.Unit _s_Unit;
        private bool _s_bold;
        private bool _s_italic;
        private bool _s_underline;
        private bool _s_ignoreHardMarginsOnPage;
        private bool _s_zOrderForeground;
        private SolidColorBrush _s_textColor;
        private SolidColorBrush _s_backColor;
        private Position _s_alignX, _s_alignY;
        private decimal _s_OffsetX, _s_OffsetY;

        /// <summary>
        /// Helper that receives the combo box and the names of two of its template parts when the
        /// control loads.
        /// </summary>
        private ComboBoxPickerHelper cbp = new ComboBoxPickerHelper();

        /// <summary>
        /// InitializeComponent builds the XAML content only; the template parts are looked up
        /// later, in UserControl_Loaded.
        /// </summary>
        public WatermarkPickerComboBox()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Template parts can be found only after the template has been applied, so the lookups run
        /// on Loaded. Each `as` cast gives null for a missing or differently typed part, and the
        /// first use of that part then throws.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            cbp.Set(WatermarkPickerCombo, "Popup", "DropDown");

            SizeUnit_cbx = WatermarkPickerCombo.Template.FindName("SizeUnit_cbx", WatermarkPickerCombo) as ComboBox;
            Text_edt = WatermarkPickerCombo.Template.FindName("Text_edt", WatermarkPickerCombo) as TextBox;
            AlignX_cbx = WatermarkPickerCombo.Template.FindName("AlignX_cbx", WatermarkPickerCombo) as ComboBox;
            AlignY_cbx = WatermarkPickerCombo.Template.FindName("AlignY_cbx", WatermarkPickerCombo) as ComboBox;
            ZOrder_cbx = WatermarkPickerCombo.Template.FindName("ZOrder_cbx", WatermarkPickerCombo) as ComboBox;
            Unit_cbx = WatermarkPickerCombo.Template.FindName("Unit_cbx", WatermarkPickerCombo) as ComboBox;
            OffsetX_spn = WatermarkPickerCombo.Template.FindName("OffsetX_spn", WatermarkPickerCombo) as DecimalUpDown;
            OffsetY_spn = WatermarkPickerCombo.Template.FindName("OffsetY_spn", WatermarkPickerCombo) as DecimalUpDown;
            RotationAngle_spn = WatermarkPickerCombo.Template.FindName("RotationAngle_spn", WatermarkPickerCombo) as DecimalUpDown;

            // Each tuple's first item is the shown text and its second is the value kept in Tag.
            // The selection is then set from the current AlignX, and likewise for AlignY below.
            LocalizedEnums.GetNamesOf_HorizontalPosition().ForEach(x => {
                AlignX_cbx.Items.Add(new ComboBoxItem { Content = x.Item1, Tag = x.Item2 });
            });
            AlignX_cbx.SelectedValue = (int)this.AlignX;

            LocalizedEnums.GetNamesOf_VerticalPosition().ForEach(x => {
                AlignY_cbx.Items.Add(new ComboBoxItem { Content = x.Item1, Tag = x.Item2 });
            });
            AlignY_cbx.SelectedValue = (int)this.AlignY;

            // Neither unit list gets a selection here; Popup_Opened selects an entry from SizeUnit
            // and Unit each time the popup opens.
            SizeUnit_cbx.Items.Add(new ComboBoxItem { Content = T._("Points", "typography:  1/72 of an inch"), Tag = Unit.Point_72i });
            SizeUnit_cbx.Items.Add(new ComboBoxItem { Content = T._("Percent of document height", ""), Tag = Unit.Percent });

            // Tag true and false mirror ZOrderForeground, and the current value picks the starting
            // entry.
            ZOrder_cbx.Items.Add(new ComboBoxItem { Content = T._("In the foreground", ""), Tag = true });
            ZOrder_cbx.Items.Add(new ComboBoxItem { Content = T._("In the background", ""), Tag = false });
            ZOrder_cbx.SelectedValue = this.ZOrderForeground;

            Unit_cbx.Items.Add(new ComboBoxItem { Content = T._("Points", "1/100 of an inch"), Tag = Unit.Point_100i });
            Unit_cbx.Items.Add(new ComboBoxItem { Content = T._("Percent of document width/height", ""), Tag = Unit.Percent });
        }
        /// <summary>
        /// Copies the three brush properties into the control's resources under NormalBorder,
        /// NormalBackground and NormalGlyph, so lookups by these keys find them. The copy happens
        /// only when the template is applied, so a later change to a brush property doesn't reach
        /// these resources.
        /// </summary>
        public override void OnApplyTemplate()
        {
            this.Resources["NormalBorder"] = this.ComboBox_Static_Border;
            this.Resources["NormalBackground"] = this.ComboBox_Static_Background;
            this.Resources["NormalGlyph"] = this.ComboBox_Static_Glyph;
        }
        public SolidColorBrush ComboBox_Static_Border
        {
            get { return (SolidColorBrush)GetValue(ComboBox_Static_BorderProperty); }
            set { SetValue(ComboBox_Static_BorderProperty, value); }
        }
        public SolidColorBrush ComboBox_Static_Glyph
        {
            get { return (SolidColorBrush)GetValue(ComboBox_Static_GlyphProperty); }
            set { SetValue(ComboBox_Static_GlyphProperty, value); }
        }
        public LinearGradientBrush ComboBox_Static_Background
        {
            get { return (LinearGradientBrush)GetValue(ComboBox_Static_BackgroundProperty); }
            set { SetValue(ComboBox_Static_BackgroundProperty, value); }
        }

        /// <summary>
        /// A delegate stored in a dependency property. Assigning adds a handler instead of
        /// replacing one: with A stored, assigning B stores A+B, and assigning null keeps A,
        /// because combining with null returns the other delegate. So no handler can be removed
        /// through this setter.
        /// </summary>
        public RoutedEventHandler ValueChanged
        {
            get { return (RoutedEventHandler)GetValue(ValueChangedProperty); }
            set {
                if (ValueChanged == null) {
                    SetValue(ValueChangedProperty, value);
                } else {
                    SetValue(ValueChangedProperty, (RoutedEventHandler)Delegate.Combine(ValueChanged, value));
                }
            }
        }
        /// <summary>
        /// Default brushes for the combo box's resting look, which OnApplyTemplate publishes to
        /// resources. The gradient runs from its first colour at the bottom (0,1) to its second at
        /// the top (0,0).
        /// </summary>
        public static readonly DependencyProperty ComboBox_Static_BorderProperty =
            DependencyProperty.Register("ComboBox_Static_Border", typeof(SolidColorBrush), typeof(WatermarkPickerComboBox), new PropertyMetadata(
                    new SolidColorBrush(Func.ToColor(0xFFACACAC))));
        public static readonly DependencyProperty ComboBox_Static_GlyphProperty =
            DependencyProperty.Register("ComboBox_Static_Glyph", typeof(SolidColorBrush), typeof(WatermarkPickerComboBox), new PropertyMetadata(
                    new SolidColorBrush(Func.ToColor(0xFF606060))));
        public static readonly DependencyProperty ComboBox_Static_BackgroundProperty =
            DependencyProperty.Register("ComboBox_Static_Background",typeof(LinearGradientBrush),typeof(WatermarkPickerComboBox), new PropertyMetadata(
                    new LinearGradientBrush(Func.ToColor(0xFFF0F0F0), Func.ToColor(0xFFE5E5E5), new Point(0.0, 1.0), new Point(0.0, 0.0))));
        public static readonly DependencyProperty ValueChangedProperty =
            DependencyProperty.Register("ValueChanged", typeof(RoutedEventHandler), typeof(WatermarkPickerComboBox), new PropertyMetadata());

        /// <summary>
        /// 响应popup打开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Popup_Opened(object sender, EventArgs e)
        {
            // Caps the text box at the drop-down grid's width minus 20. For example, a grid 300
            // wide limits the text box to 280, so long text cannot widen it past the popup.
            Grid grid = WatermarkPickerCombo.Template.FindName("DropDown", WatermarkPickerCombo) as Grid;
            double width;
            if (grid != null && (width = grid.ActualWidth) != double.NaN) { Text_edt.MaxWidth = width - 20; }

            // Reset so that the coming close counts as a cancel unless OK or the key handler sets
            // the flag first.
            ok = false;
            // Every property saved here is restored in the rollback branch of Popup_Closed, so a
            // new setting must be added to both places.
            _s_text = this.Text;
            _s_alignX = this.AlignX;
            _s_alignY = this.AlignY;
            _s_OffsetX = this.OffsetX;
            _s_OffsetY = this.OffsetY;
            _s_Unit = this.Unit;
            _s_rotationAngle = this.RotationAngle;
            _s_zOrderForeground = this.ZOrderForeground;
            _s_ignoreHardMarginsOnPage = this.IgnoreHardMarginsOnPage;
            
            _s_family = this.Family;
            _s_size = this.Size;
            _s_sizeUnit = this.SizeUnit;
            _s_bold = this.Bold;
            _s_italic = this.Italic;
            _s_underline = this.Underline;
            _s_textColor = this.TextColor;
            _s_backColor = this.BackgroundColor;

            // Reloads the spinners and unit lists from the properties on each opening, so they
            // show the stored values and not leftovers from a cancelled session.
            OffsetX_spn.Value = (decimal)OffsetX;
            OffsetY_spn.Value = (decimal)OffsetY;
            SizeUnit_cbx.SelectedValue = SizeUnit;
            Unit_cbx.SelectedValue = Unit;
            RotationAngle_spn.Value = RotationAngle;
        }
        /// <summary>
        /// 响应popup关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Popup_Closed(object sender, EventArgs e)
        {
            // Commit path: reads the lists and spinners back into the properties. Each cast
            // unboxes the selected value, so every list needs a selection when OK is used. Text,
            // font and colours aren't read here; the rollback branch restores them, which covers
            // any change made to them while the popup was open.
            if (ok) {
                this.SizeUnit = (Measurement.Unit)SizeUnit_cbx.SelectedValue;
                this.AlignX =  (Position)AlignX_cbx.SelectedValue;
                this.AlignY =  (Position)AlignY_cbx.SelectedValue;
                this.ZOrderForeground =  (bool)ZOrder_cbx.SelectedValue;
                this.OffsetX = (decimal)OffsetX_spn.Value;
                this.OffsetY = (decimal)OffsetY_spn.Value;
                this.Unit = (Measurement.Unit)Unit_cbx.SelectedValue;
                this.RotationAngle = (int)RotationAngle_spn.Value;

                // Invokes the combined handlers once per commit, with this handler's sender and
                // null arguments, so handlers must accept null arguments. A rollback doesn't
                // invoke it.
                ValueChanged?.Invoke(sender, null);
            } else {
                // Rollback: writes back all seventeen snapshot values, including the ones the
                // commit path never touches.
                this.Text = _s_text;
                this.AlignX = _s_alignX;
                this.AlignY = _s_alignY;
                this.OffsetX = _s_OffsetX;
                this.OffsetY = _s_OffsetY;
                this.Unit = _s_Unit;
                this.RotationAngle = _s_rotationAngle;
                this.ZOrderForeground = _s_zOrderForeground;
                this.IgnoreHardMarginsOnPage = _s_ignoreHardMarginsOnPage;

                this.Family = _s_family;
                this.Size = _s_size;
                this.SizeUnit = _s_sizeUnit;
                this.Bold = _s_bold;
                this.Italic = _s_italic;
                this.Underline = _s_underline;
                this.TextColor = _s_textColor;
                this.BackgroundColor = _s_backColor;
                // Notifies listeners after the restore; ValueChanged is not invoked on this path.
                OnPropertyChanged("");
            }
        }
        /// <summary>
        /// The flag must be set before the drop-down closes, because Popup_Closed reads it on
        /// closing.
        /// </summary>
        private void Ok_btn_Click(object sender, RoutedEventArgs e)
        {
            ok = true;
            WatermarkPickerCombo.IsDropDownOpen = false;
        }
        /// <summary>
        /// Relies on the flag still being false from Popup_Opened, so closing from here rolls back.
        /// </summary>
        private void Cancel_btn_Click(object sender, RoutedEventArgs e)
        {
            WatermarkPickerCombo.IsDropDownOpen = false;
        }
        /// <summary>
        /// Runs on every key press inside the popup and overwrites the flag with the helper's
        /// answer, so only the last key pressed before closing decides whether the close commits.
        /// </summary>
        private void Popup_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ok = Func.EnterKeyTest_WillPopupBeClosed(sender, e);
        }
        /// <summary>
        /// Opens the button's context menu on a normal click, building the menu only on the first
        /// click because later clicks find it already filled.
        /// </summary>
        private void Macros_btn_Click(object sender, RoutedEventArgs e)
        {
            if(sender is Button btn) {
                // Does nothing while the menu is already open, so a click then neither rebuilds it
                // nor raises another open.
                if (!btn.ContextMenu.IsOpen) {
                    if (btn.ContextMenu.Items.Count == 0) {
                        // Each pair is a macro tag and its menu caption; a tag of "-" becomes a
                        // separator and the caption is ignored.
                        foreach (var item in new Tuple<string, string>[]{
                            new Tuple<string, string>("srcfilefolder","File folder"),
                            new Tuple<string, string>("srcfilefoldername", "File folder name"),
                            new Tuple<string, string>("srcfilename", "Filename"),
                            new Tuple<string, string>("srcfileext", "File extension"),
                            new Tuple<string, string>("srcfiletype", "File type"),
                            new Tuple<string, string>("srcfiledate", "File date"),
                            new Tuple<string, string>("srcfiletime", "File time"),
                            new Tuple<string, string>("srcfilepages", "File pages"),
                            new Tuple<string, string>("srcfilepageno", "File page number"),
                            new Tuple<string, string>("author", "File author"),
                            new Tuple<string, string>("creator", "File creator"),
                            new Tuple<string, string>("customtext", "File custom text"),
                            new Tuple<string, string>("-", ""),
                            new Tuple<string, string>("copies", "Copies"),
                            new Tuple<string, string>("-", ""),
                            new Tuple<string, string>("date", "Date"),
                            new Tuple<string, string>("time", "Time"),
                            new Tuple<string, string>("-", ""),
                            new Tuple<string, string>("listitemno", "Item # in list")
                            }) {
                            if(item.Item1 == "-") {
                                // Menu items to separate macros
                                btn.ContextMenu.Items.Add(new Separator());
                            } else {
                                MenuItem menuItem = new MenuItem() { Header = item.Item2, Tag = item.Item1 };
                                // Inserts the tag in braces at the caret. For example, with the
                                // caret at 5 in "Page " and the tag srcfilepageno, the text
                                // becomes "Page {srcfilepageno}". The whole Text is reassigned
                                // rather than typed at the caret.
                                menuItem.Click += new RoutedEventHandler((sender2, e2) => {
                                    if(sender2 is MenuItem menu) {
                                        Text_edt.Text = Text_edt.Text.Insert(Text_edt.CaretIndex, "{" + (string)menu.Tag + "}");
                                    }
                                });
                                btn.ContextMenu.Items.Add(menuItem);
                            }
                        }
                    }
                    // Stops the click from routing further, then sends a synthetic right-button
                    // mouse-up with the button as its source, which WPF handles like a right click
                    // and so opens the button's ContextMenu.
                    e.Handled = true;
                    var eventArg = new System.Windows.Input.MouseButtonEventArgs(
                        System.Windows.Input.Mouse.PrimaryDevice,
                        Environment.TickCount,
                        System.Windows.Input.MouseButton.Right) { RoutedEvent = System.Windows.Input.Mouse.MouseUpEvent, Source = sender };

                    System.Windows.Input.InputManager.Current.ProcessInput(eventArg);//弹出上下文菜单
                }
            }
        }
    }
}
