/*
 * Provides a combo box whose drop-down edits a recurse-subfolders flag and a newline-separated
 * list of exclude masks, plus two multi-value converters for how the closed box looks. Opening the
 * popup saves a snapshot of both values. Closing it raises ValueChanged if OK was pressed or Enter
 * closed it; otherwise it restores the snapshot. RecurseSubfoldersConverter builds the summary
 * text. RecurseSubfoldersFontWeight_Converter turns the text bold when the values differ from a
 * given Tp_RecurseSubfolders.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Utils.Controls
{
	using Localization;
	using TaskProcessor.Communicator;

	public class RecurseSubfoldersConverter : System.Windows.Data.IMultiValueConverter
	{
		public object Convert(object[] values, System.Type TargetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Takes exactly two bindings, the flag and the masks text. Any other count, or a flag
			// that is not a bool, returns UnsetValue.
			if(values.Length == 2) {
				var r = values[0] as bool?;
				if(r != null) {
					// nameof yields the identifier text itself, so the summary starts with the
					// literal "Enabled" or "Disabled".
					string res = (bool)r ? nameof(Status.Enabled) : nameof(Status.Disabled);
					var s = values[1] as string;
					if(s != null && !s.IsEmpty()) {
						// Each line is trimmed and blank lines are dropped, so "a\r\n\n b" gives a
						// and b, because Trim also removes the \r.
						var excludeMasksList = s.Split('\n').Select(p => p.Trim()).Where(p => !p.IsNullOrEmpty()).ToList();
						if(!excludeMasksList.IsNullOrEmpty()) {
							res += "; Exclude=";
							excludeMasksList.ForEach(x => res += $"\"{x}\", ");
							// Example: flag true and masks "a\nb" build `Enabled; Exclude="a",
							// "b", ` before the trim, which leaves `Enabled; Exclude="a", "b"`.
							return res.RemoveLast().RemoveLast(); //remove last  ',' and ' '
						}
					}
					return res;
				}
			}
			return DependencyProperty.UnsetValue;
		}

		public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}
	}

	public class RecurseSubfoldersFontWeight_Converter : System.Windows.Data.IMultiValueConverter
	{
		public object Convert(object[] values, System.Type TargetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Takes three bindings: flag, masks text and the value to compare against. A null flag
			// or null masks leaves the weight Normal.
			if(values.Length == 3) {
				var rsf = values[0] as bool?;
				bool r = rsf ?? false;
				if(rsf != null && values[1] is string sex && values[2] is Tp_RecurseSubfolders current) {
					// Bold marks a setting that differs from the compared value, as decided by
					// Tp_RecurseSubfolders.Equals.
					if(!current.Equals(new Tp_RecurseSubfolders { recurseSubfolders = r, subfolderExcludeMasks = sex }))
						return FontWeights.Bold;
				}
			}
			return FontWeights.Normal;
		}

		public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}
	}

	public partial class RecurseSubfoldersComboBox: UserControl, System.ComponentModel.INotifyPropertyChanged
	{
		public static readonly DependencyProperty RecurseSubfoldersProperty = DependencyProperty.Register(nameof(RecurseSubfolders), typeof(bool), typeof(RecurseSubfoldersComboBox), new UIPropertyMetadata(true));
		public bool RecurseSubfolders { get => (bool)GetValue(RecurseSubfoldersProperty); set => SetValue(RecurseSubfoldersProperty, value); }

		public static readonly DependencyProperty ExcludeMasksProperty = DependencyProperty.Register(nameof(ExcludeMasks), typeof(string), typeof(RecurseSubfoldersComboBox), new UIPropertyMetadata(null));
		public string ExcludeMasks { get => (string)GetValue(ExcludeMasksProperty); set => SetValue(ExcludeMasksProperty, value); }

		public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(nameof(DefaultValue), typeof(Tp_RecurseSubfolders), typeof(RecurseSubfoldersComboBox), new UIPropertyMetadata(null));
		public Tp_RecurseSubfolders DefaultValue { get => (Tp_RecurseSubfolders)GetValue(DefaultValueProperty); set => SetValue(DefaultValueProperty, value); }

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Initialised in UserControl_Loaded, once the named combo box exists.
		/// </summary>
		ComboBoxPickerHelper cbp = new ComboBoxPickerHelper();

		public RecurseSubfoldersComboBox()
		{
			InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			cbp.Set(RecurseSubfoldersCombo, "Popup", "DropDown");
		}

		/// <summary>
		/// Copies the brush properties into the control's resources under the keys NormalBorder,
		/// NormalBackground and NormalGlyph.
		/// </summary>
		public override void OnApplyTemplate()
		{
			Resources["NormalBorder"]     = ComboBox_Static_Border;
			Resources["NormalBackground"] = ComboBox_Static_Background;
			Resources["NormalGlyph"]      = ComboBox_Static_Glyph;
		}

		public static readonly DependencyProperty ComboBox_Static_BorderProperty     = DependencyProperty.Register(nameof(ComboBox_Static_Border), typeof(SolidColorBrush), typeof(RecurseSubfoldersComboBox),
				new PropertyMetadata(new SolidColorBrush(Func.ToColor(0xffacacac))));
		public static readonly DependencyProperty ComboBox_Static_GlyphProperty      = DependencyProperty.Register(nameof(ComboBox_Static_Glyph), typeof(SolidColorBrush), typeof(RecurseSubfoldersComboBox),
				new PropertyMetadata(new SolidColorBrush(Func.ToColor(0xff606060))));
		public static readonly DependencyProperty ComboBox_Static_BackgroundProperty = DependencyProperty.Register(nameof(ComboBox_Static_Background), typeof(LinearGradientBrush), typeof(RecurseSubfoldersComboBox),
				new PropertyMetadata(new LinearGradientBrush(Func.ToColor(0xfff0f0f0), Func.ToColor(0xffe5e5e5), new Point(0.0, 1.0), new Point(0.0, 0.0))));

		public SolidColorBrush ComboBox_Static_Border     { get { return (SolidColorBrush)GetValue(ComboBox_Static_BorderProperty);}     set { SetValue(ComboBox_Static_BorderProperty, value); } }
		public SolidColorBrush ComboBox_Static_Glyph      { get { return (SolidColorBrush)GetValue(ComboBox_Static_GlyphProperty);}      set { SetValue(ComboBox_Static_GlyphProperty, value); } }
		public LinearGradientBrush ComboBox_Static_Background { get { return (LinearGradientBrush)GetValue(ComboBox_Static_BackgroundProperty);} set { SetValue(ComboBox_Static_BackgroundProperty, value); } }

		/// <summary>
		/// Setting a handler while one is already stored combines the two delegates, so repeated
		/// assignments add handlers instead of replacing them.
		/// </summary>
		public RoutedEventHandler ValueChanged { get => (RoutedEventHandler)GetValue(ValueChangedProperty); set { if(ValueChanged == null) SetValue(ValueChangedProperty, value); else SetValue(ValueChangedProperty, ValueChanged + value); } }
		public static readonly DependencyProperty ValueChangedProperty = DependencyProperty.Register(nameof(ValueChanged), typeof(RoutedEventHandler), typeof(RecurseSubfoldersComboBox), new PropertyMetadata());

		/// <summary>
		/// ok decides whether the current popup session commits. It is reset each time the popup
		/// opens.
		/// </summary>
		bool ok;
		bool _s_recurseSubfolders;
		string _s_excludeMasks;

		/// <summary>
		/// The snapshot lets any close without OK roll back the edits made inside the popup.
		/// </summary>
		private void Popup_Opened(object sender, System.EventArgs e)
		{
			ok = false;
			_s_recurseSubfolders = RecurseSubfolders;
			_s_excludeMasks = ExcludeMasks;
		}

		private void Popup_Closed(object sender, System.EventArgs e)
		{
			// On commit the bound properties already hold the edited values, so only ValueChanged
			// is raised, with null args.
			if(ok)
				ValueChanged?.Invoke(sender, null);
			else {
				// Cancel, Escape and clicking outside all come here and restore the values saved
				// on open.
				RecurseSubfolders = _s_recurseSubfolders;
				ExcludeMasks = _s_excludeMasks;
			}
		}

		private void Ok_btn_Click(object sender, RoutedEventArgs e)
		{
			// ok must be set before the drop-down closes, because Popup_Closed reads it to decide.
			ok = true;
			RecurseSubfoldersCombo.IsDropDownOpen = false;
		}

		private void Cancel_btn_Click(object sender, RoutedEventArgs e)
		{
			RecurseSubfoldersCombo.IsDropDownOpen = false;
		}

		private void Popup_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Each key press overwrites ok, so only the helper's verdict on the last key counts.
			ok = Func.EnterKeyTest_WillPopupBeClosed(sender, e);
		}
	}
}
