/*
 * A combo box whose drop-down holds a PropertyGrid, Pg_pg, found in the template, for editing
 * ItemList, with Result holding the edited values as an IniFile. On load the grid is filled and
 * Result is set. Opening the drop-down snapshots cloned rows into view. OK sets ok and closes,
 * after which Popup_Closed refreshes Result and raises ValueChanged; closing any other way reloads
 * the snapshot, so the edits are discarded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Utils.Controls
{
    /// <summary>
    /// Interaction logic for PropertyGridComboBox.xaml
    /// </summary>
    public partial class PropertyGridComboBox : UserControl
    {
        public PropertyGridComboBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set in UserControl_Loaded and used without a null check by the popup handlers, so the
        /// drop-down must not open before the control has loaded.
        /// </summary>
        PropertyGrid Pg_pg;
        /// <summary>
        /// Reset to false on every opening and set only by the OK button, so Cancel or clicking
        /// away from the drop-down counts as cancel.
        /// </summary>
        bool ok;
        /// <summary>
        /// Snapshot from Pg_pg.ToList, a List&lt;ItemBase&gt; held as object for FromListObj.
        /// </summary>
        object view;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Pg_pg = PropertyGridCombo.Template.FindName("Pg_pg", PropertyGridCombo) as PropertyGrid;
            // Result is set only when the grid accepted a non-empty list.
            if (ItemList != null && Pg_pg.FromList(ItemList))
            {
                Result = Pg_pg.ToIni();
            }
        }

        /// <summary>
        /// Copies the three brush properties into this control's resources under NormalBorder,
        /// NormalBackground and NormalGlyph. Brush values assigned after the template is applied
        /// are not copied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Resources["NormalBorder"] = ComboBox_Static_Border;
            Resources["NormalBackground"] = ComboBox_Static_Background;
            Resources["NormalGlyph"] = ComboBox_Static_Glyph;
        }

        public static readonly DependencyProperty ItemListProperty = DependencyProperty.Register(
            "ItemList", typeof(PropertyItemList), typeof(PropertyGridComboBox), new PropertyMetadata(null));

        public PropertyItemList ItemList
        {
            get { return (PropertyItemList)GetValue(ItemListProperty); }
            set { SetValue(ItemListProperty, value); }
        }

        public static readonly DependencyProperty ResultProperty = DependencyProperty.Register(
            "Result", typeof(IniFile), typeof(PropertyGridComboBox), new PropertyMetadata(null));

        public IniFile Result
        {
            get { return (IniFile)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }

        public static readonly DependencyProperty MakeTitleProperty = DependencyProperty.Register(
            "MakeTitle", typeof(Func<IniFile, string>), typeof(PropertyGridComboBox), new PropertyMetadata(null));

        public Func<IniFile, string> MakeTitle
        {
            get { return (Func<IniFile, string>)GetValue(MakeTitleProperty); }
            set { SetValue(MakeTitleProperty, value); }
        }


        public static readonly DependencyProperty ComboBox_Static_BorderProperty = DependencyProperty.Register(
            "ComboBox_Static_Border", typeof(SolidColorBrush), typeof(PropertyGridComboBox), new PropertyMetadata(new SolidColorBrush(Utils.Func.ToColor(0xffacacac))));
        public SolidColorBrush ComboBox_Static_Border
        {
            get { return (SolidColorBrush)GetValue(ComboBox_Static_BorderProperty); }
            set { SetValue(ComboBox_Static_BorderProperty, value); }
        }
        public static readonly DependencyProperty ComboBox_Static_GlyphProperty = DependencyProperty.Register(
            "ComboBox_Static_Glyph", typeof(SolidColorBrush), typeof(PropertyGridComboBox), new PropertyMetadata(new SolidColorBrush(Utils.Func.ToColor(0xff606060))));
        public SolidColorBrush ComboBox_Static_Glyph
        {
            get { return (SolidColorBrush)GetValue(ComboBox_Static_GlyphProperty); }
            set { SetValue(ComboBox_Static_GlyphProperty, value); }
        }

        /// <summary>
        /// Defaults to a vertical gradient running from the bottom point (0,1) to the top point
        /// (0,0).
        /// </summary>
        public static readonly DependencyProperty ComboBox_Static_BackgroundProperty = DependencyProperty.Register(
            "ComboBox_Static_Background", typeof(LinearGradientBrush), typeof(PropertyGridComboBox),
            new PropertyMetadata(new LinearGradientBrush(
                Utils.Func.ToColor(0xfff0f0f0), Utils.Func.ToColor(0xffe5e5e5), new Point(0, 1), new Point(0, 0))));
        public LinearGradientBrush ComboBox_Static_Background
        {
            get { return (LinearGradientBrush)GetValue(ComboBox_Static_BackgroundProperty); }
            set { SetValue(ComboBox_Static_BackgroundProperty, value); }
        }

        /// <summary>
        /// Like PropertyGrid.DataValuesChanged, each assignment adds a handler instead of replacing
        /// the stored one.
        /// </summary>
        public RoutedEventHandler ValueChanged
        {
            get { return (RoutedEventHandler)GetValue(ValueChangedProperty); }
            set
            {
                if (ValueChanged == null)
                {
                    SetValue(ValueChangedProperty, value);
                }
                else
                {
                    RoutedEventHandler combined = ValueChanged + value;
                    SetValue(ValueChangedProperty, combined);
                }
            }
        }
        public static readonly DependencyProperty ValueChangedProperty =
DependencyProperty.Register("ValueChanged", typeof(RoutedEventHandler), typeof(PropertyGridComboBox), new PropertyMetadata());


        private void Popup_Opened(object sender, EventArgs e)
        {
            // Cleared first so that only an OK click during this opening commits.
            ok = false;
            if (ItemList != null)
            {
                // Fills the grid here if loading did not.
                if(Pg_pg.IsEmpty)
                {
                    Pg_pg.FromList(ItemList);
                }
                // Result is recomputed so that it matches the grid at the moment the drop-down
                // opens.
                view = Pg_pg.ToList();
                Result = Pg_pg.ToIni();
            }
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            if (ok)
            {
                Result = Pg_pg.ToIni();
                if (ValueChanged != null)
                {
                    // ValueChanged receives null event data.
                    ValueChanged(sender, null);
                }
            }
            else
            {
                // Rebuilds the grid from the cloned snapshot. When no snapshot was taken,
                // FromListObj returns false and the grid keeps its rows.
                Pg_pg.FromListObj(view);
                view = null;
            }
        }

        private void Ok_btn_Click(object sender, RoutedEventArgs e)
        {
            // Popup_Closed reads this flag when the drop-down closes, so it is set before closing.
            ok = true;
            PropertyGridCombo.IsDropDownOpen = false;
        }

        private void Cancel_btn_Click(object sender, RoutedEventArgs e)
        {
            // ok is still false from Popup_Opened, so closing reverts to the snapshot.
            PropertyGridCombo.IsDropDownOpen = false;
        }
    }
}
