/*
 * A WPF drop-down control that edits a font as family, size, bold, italic, underline and text
 * color dependency properties, each with its own default. Its popup works as an edit session:
 * opening it snapshots the current values, the OK button marks the session accepted, and on close
 * the values are either kept and ValueChanged is invoked, or restored from the snapshot. Three
 * theme brush properties are copied into the control's resources when the template is applied.
 */
namespace Utils.Controls {
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	using TaskProcessor.Communicator;

	/// <summary>
	/// Interaktionslogik für FontPickerComboBox.xaml
	/// </summary>
	public partial class FontPickerComboBox: UserControl, INotifyPropertyChanged
	{

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged only when a handler is attached; Popup_Closed calls it with an
		/// empty name after restoring the snapshot.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName) {
			if (this.PropertyChanged != null) {
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#region family
		public static readonly DependencyProperty FamilyProperty =
			DependencyProperty.Register(
				"Family", typeof(string),
				typeof(FontPickerComboBox),
				new UIPropertyMetadata("Arial"));

		public string Family {
			get { return (string)GetValue(FamilyProperty); }
			set { SetValue(FamilyProperty, value); }
		}
		#endregion
		#region size
		public static readonly DependencyProperty SizeProperty =
			DependencyProperty.Register(
				"Size", typeof(int), typeof(FontPickerComboBox),
				new UIPropertyMetadata(12));

		public int Size {
			get { return (int)GetValue(SizeProperty); }
			set { SetValue(SizeProperty, value); }
		}
		#endregion
		#region bold
		public static readonly DependencyProperty BoldProperty =
			DependencyProperty.Register(
				"Bold", typeof(bool), typeof(FontPickerComboBox),
				new UIPropertyMetadata(false));

		public bool Bold {
			get { return (bool)GetValue(BoldProperty); }
			set { SetValue(BoldProperty, value); }
		}
		#endregion
		#region italic
		public static readonly DependencyProperty ItalicProperty =
			DependencyProperty.Register(
				"Italic", typeof(bool), typeof(FontPickerComboBox),
				new UIPropertyMetadata(false));

		public bool Italic {
			get { return (bool)GetValue(ItalicProperty); }
			set { SetValue(ItalicProperty, value); }
		}
		#endregion
		#region underline
		public static readonly DependencyProperty UnderlineProperty =
			DependencyProperty.Register(
				"Underline", typeof(bool), typeof(FontPickerComboBox),
				new UIPropertyMetadata(false));

		public bool Underline {
			get { return (bool)GetValue(UnderlineProperty); }
			set { SetValue(UnderlineProperty, value); }
		}
		#endregion
		#region text color
		public static readonly DependencyProperty TextColorProperty =
			DependencyProperty.Register(
				"TextColor", typeof(SolidColorBrush),
				typeof(FontPickerComboBox),
				new UIPropertyMetadata(new SolidColorBrush(Func.ToColor(0xFF000000))));

		public SolidColorBrush TextColor {
			get { return (SolidColorBrush)GetValue(TextColorProperty); }
			set { SetValue(TextColorProperty, value); }
		}
		#endregion
		#region defaultFont
		/// <summary>
		/// Registered without a default, so DefaultFont reads null until it is set; nothing in this
		/// class reads it.
		/// </summary>
		public static readonly DependencyProperty DefaultFontProperty =
			DependencyProperty.Register(
				"DefaultFont", typeof(Tp_Font),
				typeof(FontPickerComboBox),
				new UIPropertyMetadata());

		public Tp_Font DefaultFont {
			get { return (Tp_Font)GetValue(DefaultFontProperty); }
			set { SetValue(DefaultFontProperty, value); }
		}
		#endregion

		#region helper
		/// <summary>
		/// Lives as long as the control and is configured once, in UserControl_Loaded.
		/// </summary>
		private ComboBoxPickerHelper cbp = new ComboBoxPickerHelper();

		public FontPickerComboBox() {
			InitializeComponent();
		}

		/// <summary>
		/// Runs on Loaded, so FontPickerCombo exists before the helper is given it along with the
		/// two part names "Popup" and "DropDown".
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			cbp.Set(FontPickerCombo, "Popup", "DropDown");
		}
		#endregion
		#region theme

		/// <summary>
		/// Publishes the theme brushes under the keys NormalBorder, NormalBackground and
		/// NormalGlyph. The values are copied only here, so setting a theme property after the
		/// template is applied leaves those resources unchanged.
		/// </summary>
		public override void OnApplyTemplate() {
			Resources["NormalBorder"] = ComboBox_Static_Border;
			Resources["NormalBackground"] = ComboBox_Static_Background;
			Resources["NormalGlyph"] = ComboBox_Static_Glyph;
		}

		public static readonly DependencyProperty ComboBox_Static_BorderProperty =
			DependencyProperty.Register(
				"ComboBox_Static_Border", typeof(SolidColorBrush), typeof(FontPickerComboBox),
				new PropertyMetadata(new SolidColorBrush(Func.ToColor(0xFFACACAC))));

		public SolidColorBrush ComboBox_Static_Border {
			get { return (SolidColorBrush)GetValue(ComboBox_Static_BorderProperty); }
			set { SetValue(ComboBox_Static_BorderProperty, value); }
		}

		public static readonly DependencyProperty ComboBox_Static_GlyphProperty =
			DependencyProperty.Register(
				"ComboBox_Static_Glyph", typeof(SolidColorBrush), typeof(FontPickerComboBox),
				new PropertyMetadata(new SolidColorBrush(Func.ToColor(0xFF606060))));

		public SolidColorBrush ComboBox_Static_Glyph {
			get { return (SolidColorBrush)GetValue(ComboBox_Static_GlyphProperty); }
			set { SetValue(ComboBox_Static_GlyphProperty, value); }
		}

		public static readonly DependencyProperty ComboBox_Static_BackgroundProperty =
			DependencyProperty.Register(
				"ComboBox_Static_Background", typeof(LinearGradientBrush), typeof(FontPickerComboBox),
				new PropertyMetadata(new LinearGradientBrush(
					Func.ToColor(0xFFF0F0F0), Func.ToColor(0xFFE5E5E5),
					new Point(0, 1), new Point(0, 0))));

		public LinearGradientBrush ComboBox_Static_Background {
			get { return (LinearGradientBrush)GetValue(ComboBox_Static_BackgroundProperty); }
			set { SetValue(ComboBox_Static_BackgroundProperty, value); }
		}
		#endregion
		#region value changed event

		public static readonly DependencyProperty ValueChangedProperty =
			DependencyProperty.Register(
				"ValueChanged", typeof(RoutedEventHandler), typeof(FontPickerComboBox),
				new PropertyMetadata());
		/// <summary>
		/// The setter adds to the stored delegate rather than replacing it: assigning handler A and
		/// then handler B stores A+B, and both run when Popup_Closed invokes it. The getter returns
		/// the combined delegate, or null if it was never set.
		/// </summary>
		public RoutedEventHandler ValueChanged {
			get { return (RoutedEventHandler)GetValue(ValueChangedProperty); }
			set { if(ValueChanged == null) SetValue(ValueChangedProperty, value); else SetValue(ValueChangedProperty, ValueChanged + value); }
		}

		#endregion
		#region popup ok

		/// <summary>
		/// True only between an OK click and the next Popup_Opened; decides whether Popup_Closed
		/// keeps or reverts the edits.
		/// </summary>
		private bool ok = false;

		/// <summary>
		/// Snapshot of the font values taken when the popup opens, used to undo the edits when it
		/// closes without OK.
		/// </summary>
		private string _s_family;
		private int _s_size;
		private bool _s_bold;
		private bool _s_italic;
		private bool _s_underline;
		private SolidColorBrush _s_textColor;

		private void Popup_Opened(object sender, EventArgs e) {
			ok = false;
			_s_family = Family;
			_s_size = Size;
			_s_bold = Bold;
			_s_italic = Italic;
			_s_underline = Underline;
			_s_textColor = TextColor;
		}

		/// <summary>
		/// An accepted session keeps the edited values and calls ValueChanged with the sender and
		/// null event arguments. Any other close, including Cancel, writes the snapshot back and
		/// then raises PropertyChanged.
		/// </summary>
		private void Popup_Closed(object sender, EventArgs e) {
			if(ok == true) {
				if(ValueChanged != null)
					ValueChanged(sender, null);
			} else {
				Family = _s_family;
				Size = _s_size;
				Bold = _s_bold;
				Italic = _s_italic;
				Underline = _s_underline;
				TextColor = _s_textColor;
				OnPropertyChanged("");
			}
		}

		/// <summary>
		/// The flag is set before the drop-down closes, so the close handling sees an accepted
		/// session.
		/// </summary>
		private void Ok_btn_Click(object sender, RoutedEventArgs e) {
			ok = true;
			FontPickerCombo.IsDropDownOpen = false;
		}
		private void Cancel_btn_Click(object sender, RoutedEventArgs e) {
			FontPickerCombo.IsDropDownOpen = false;
		}
		#endregion
	}
}
