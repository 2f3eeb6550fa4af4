/*
 * Defines three WPF controls that pass settings to their templates through resources or bindings
 * set up in OnApplyTemplate. ButtonedEdit is a TextBox with a button in its template: it forwards
 * its Click handler to that button and publishes icon brushes, geometry and computed sizes as
 * resources for the template. CustomComboBox copies three brush properties into resources under
 * dotted keys. DecimalUpDown is a numeric spinner split across partial class files; this part
 * declares its dependency properties, the clip-or-wrap rule run whenever Value, Minimum or Maximum
 * changes, the text converter and the step helpers. Its clipping stays off until the template has
 * been applied and the init flag is set.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Utils.Controls
{
	public class ButtonedEdit : TextBox
	{
		// The default template (Themes/Generic.xaml) holds the Btn_btn part.
		static ButtonedEdit() => DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonedEdit), new FrameworkPropertyMetadata(typeof(ButtonedEdit)));

		/// <summary>
		/// Holds the handler forwarded to the template button, kept as a delegate-typed dependency
		/// property rather than a CLR event.
		/// </summary>
		public static readonly DependencyProperty ClickProperty =
			DependencyProperty.Register("Click", typeof(RoutedEventHandler), typeof(ButtonedEdit), new PropertyMetadata(null));

		public static readonly DependencyProperty IconFillProperty =
			DependencyProperty.Register("IconFill", typeof(SolidColorBrush), typeof(ButtonedEdit), new PropertyMetadata(Brushes.Green));

		public static readonly DependencyProperty IconFillHotProperty =
			DependencyProperty.Register("IconFillHot", typeof(SolidColorBrush), typeof(ButtonedEdit), new PropertyMetadata(Brushes.Red));

		public static readonly DependencyProperty IconFillDisabledProperty =
			DependencyProperty.Register("IconFillDisabled", typeof(SolidColorBrush), typeof(ButtonedEdit), new PropertyMetadata(Brushes.Gray));

		public static readonly DependencyProperty IconPathDataProperty =
			DependencyProperty.Register("IconPathData", typeof(Geometry), typeof(ButtonedEdit), new PropertyMetadata(new RectangleGeometry(new Rect(0, 0, 16, 16))));

		/// <summary>
		/// Width-to-height ratio of the icon; OnApplyTemplate multiplies the computed icon height
		/// by it.
		/// </summary>
		public static readonly DependencyProperty IconXYRatioProperty =
		  DependencyProperty.Register("IconXYRatio", typeof(double), typeof(ButtonedEdit), new PropertyMetadata(1.0));

		public static readonly DependencyProperty TextLeftPaddingProperty =
		  DependencyProperty.Register("TextLeftPadding", typeof(double), typeof(ButtonedEdit), new PropertyMetadata(0.0));


		/// <summary>
		/// Space above and below the icon, subtracted twice from Height to get the icon height.
		/// </summary>
		public static readonly DependencyProperty IconVertPaddingProperty =
		  DependencyProperty.Register("IconVertPadding", typeof(double), typeof(ButtonedEdit), new PropertyMetadata(3.0));

		public static readonly DependencyProperty IconRightPaddingProperty =
		  DependencyProperty.Register("IconRightPadding", typeof(double), typeof(ButtonedEdit), new PropertyMetadata(3.0));

		public RoutedEventHandler Click
		{
			get { return (RoutedEventHandler)GetValue(ClickProperty); }
			// Once a handler is stored, each assignment is combined with it by delegate addition
			// instead of replacing it; assigning null leaves the stored handler as it was.
			set
			{
				if (Click == null)
				{
					SetValue(ClickProperty, value);
				}
				else
				{
					SetValue(ClickProperty, Click + value);
				}
			}
		}

		Button _btn = null;
		/// <summary>
		/// Setting the button detaches the current Click from the previous button and attaches it
		/// to the new one. Only the handler stored at that moment is attached; handlers added later
		/// reach the property but not the button until the template is applied again.
		/// </summary>
		Button Btn
		{
			set
			{
				if (_btn != null && Click != null) _btn.Click -= Click;
				_btn = value;
				if (_btn != null && Click != null) _btn.Click += Click;
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			Btn = GetTemplateChild("Btn_btn") as Button;

			// The values go into the control's own resources for the template, and are read once
			// per template application.
			Resources["IconFill"] = IconFill;
			Resources["IconFillHot"] = IconFillHot;
			Resources["IconFillDisabled"] = IconFillDisabled;
			Resources["IconPathData"] = IconPathData;

			// Sizes derive from the explicit Height, so the control needs one set. Example: Height
			// 30, IconVertPadding 3 and IconXYRatio 1 give a 24 by 24 icon and a text right
			// padding of 3 + 24 = 27, which keeps typed text clear of the button.
			double height = Height - IconVertPadding * 2;
			double width = height * IconXYRatio;
			double rightPadding = 3.0 + width;

			Resources["IconWidth"] = width;
			Resources["IconHeight"] = height;
			Resources["IconRightMargin"] = new Thickness(0, 0, IconRightPadding, 0);
			// Requires the template to contain Btn_btn as a Button, since _btn is dereferenced
			// here; the button is sized directly as well as through the resources.
			_btn.Width = width;
			_btn.Height = height;

			Resources["TextPadding"] = new Thickness(TextLeftPadding, 0, rightPadding, 0);
		}

		public SolidColorBrush IconFill { get { return (SolidColorBrush)GetValue(IconFillProperty); } set { SetValue(IconFillProperty, value); } }
		public SolidColorBrush IconFillHot { get { return (SolidColorBrush)GetValue(IconFillHotProperty); } set { SetValue(IconFillHotProperty, value); } }
		public SolidColorBrush IconFillDisabled { get { return (SolidColorBrush)GetValue(IconFillDisabledProperty); } set { SetValue(IconFillDisabledProperty, value); } }
		public Geometry IconPathData { get { return (Geometry)GetValue(IconPathDataProperty); } set { SetValue(IconPathDataProperty, value); } }
		public double IconXYRatio { get { return (double)GetValue(IconXYRatioProperty); } set { SetValue(IconXYRatioProperty, value); } }
		public double TextLeftPadding { get { return (double)GetValue(TextLeftPaddingProperty); } set { SetValue(TextLeftPaddingProperty, value); } }
		public double IconVertPadding { get { return (double)GetValue(IconVertPaddingProperty); } set { SetValue(IconVertPaddingProperty, value); } }
		public double IconRightPadding { get { return (double)GetValue(IconRightPaddingProperty); } set { SetValue(IconRightPaddingProperty, value); } }
	}

	/// <summary>
	/// ComboBox whose static border, glyph and background brushes can be set as properties and
	/// reach the template as resources.
	/// </summary>
	public class CustomComboBox : ComboBox
	{
		/// <summary>
		/// Defaults are built from Func.ToColor values; each property maps to the resource key that
		/// has dots where the property name has underscores.
		/// </summary>
		public static readonly DependencyProperty ComboBox_Static_BorderProperty =
		   DependencyProperty.Register("ComboBox_Static_Border", typeof(SolidColorBrush), typeof(CustomComboBox),
		   new PropertyMetadata(new SolidColorBrush(Func.ToColor(0xFFACACAC))));

		public static readonly DependencyProperty ComboBox_Static_GlyphProperty =
		  DependencyProperty.Register("ComboBox_Static_Glyph", typeof(SolidColorBrush), typeof(CustomComboBox),
		  new PropertyMetadata(new SolidColorBrush(Func.ToColor(0xFF606060))));

		public static readonly DependencyProperty ComboBox_Static_BackgroundProperty =
			   DependencyProperty.Register("ComboBox_Static_Background", typeof(LinearGradientBrush), typeof(CustomComboBox),
			   new PropertyMetadata(new LinearGradientBrush(Func.ToColor(0xFFF0F0F0), Func.ToColor(0xFFE5E5E5), new Point(0, 1), new Point(0, 0))));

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
		/// The copies happen only here, so later changes to these properties do not update the
		/// resources.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			Resources["ComboBox.Static.Border"] = ComboBox_Static_Border;
			Resources["ComboBox.Static.Background"] = ComboBox_Static_Background;
			Resources["ComboBox.Static.Glyph"] = ComboBox_Static_Glyph;
		}
	}

	public partial class DecimalUpDown : Control, INotifyPropertyChanged
	{
		static DecimalUpDown() => DefaultStyleKeyProperty.OverrideMetadata(typeof(DecimalUpDown), new FrameworkPropertyMetadata(typeof(DecimalUpDown)));

		/// <summary>
		/// False until OnApplyTemplate finishes; while it is false, ClipValue neither clips nor
		/// raises ValueChanged, so bounds and Value can be set in any order before the template is
		/// applied.
		/// </summary>
		private bool init;

		/// <summary>
		/// Raised with an empty name to refresh computed CLR properties such as IsUpBtnEnabled and
		/// UpBtnPathFill, which have no change notification of their own.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public static readonly DependencyProperty TextAlignmentProperty =
			DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(DecimalUpDown), new UIPropertyMetadata(TextAlignment.Right));
		public TextAlignment TextAlignment
		{
			get { return (TextAlignment)GetValue(TextAlignmentProperty); }
			set { SetValue(TextAlignmentProperty, value); }
		}

		public static readonly DependencyProperty FormatStringProperty =
			DependencyProperty.Register("FormatString", typeof(string), typeof(DecimalUpDown), new UIPropertyMetadata(string.Empty));
		public string FormatString
		{
			get { return (string)GetValue(FormatStringProperty); }
			set { SetValue(FormatStringProperty, value); }
		}

		/// <summary>
		/// True clamps an out-of-range Value to the nearer bound. False wraps it to the opposite
		/// bound, and also lets Incr and Decr step past a bound so that the wrap can happen.
		/// </summary>
		public static readonly DependencyProperty ClipValueToMinMaxProperty =
			DependencyProperty.Register("ClipValueToMinMax", typeof(bool), typeof(DecimalUpDown), new UIPropertyMetadata(true));
		public bool ClipValueToMinMax
		{
			get { return (bool)GetValue(ClipValueToMinMaxProperty); }
			set { SetValue(ClipValueToMinMaxProperty, value); }
		}

		/// <summary>
		/// Maximum, Minimum and Value share ValueChangedCallback, so changing a bound re-checks the
		/// current Value.
		/// </summary>
		public static readonly DependencyProperty MaximumProperty =
			DependencyProperty.Register("Maximum", typeof(decimal), typeof(DecimalUpDown), new UIPropertyMetadata(decimal.MaxValue, ValueChangedCallback));
		public decimal Maximum
		{
			get { return (decimal)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		public static readonly DependencyProperty MinimumProperty =
			DependencyProperty.Register("Minimum", typeof(decimal), typeof(DecimalUpDown), new UIPropertyMetadata(decimal.MinValue, ValueChangedCallback));
		public decimal Minimum
		{
			get { return (decimal)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(decimal), typeof(DecimalUpDown),
			new UIPropertyMetadata(decimal.Zero, ValueChangedCallback));
		public decimal Value
		{
			get { return (decimal)GetValue(ValueProperty); }
			// SetCurrentValue changes the effective value without replacing a binding or local
			// value on Value, so a binding set by the host stays in place when the control steps
			// or clips.
			set { this.SetCurrentValue(ValueProperty, value); }
		}

		private static void ValueChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			DecimalUpDown control = o as DecimalUpDown;
			if (control != null && e.NewValue is decimal)
			{
				// Clipping runs before the notification, so PropertyChanged listeners see the
				// clipped value.
				control.ClipValue();
				control.OnPropertyChanged("");// No property name means all properties changed to the CLR, see PropertyChangedEventArgs documentation
			}
		}

		/// <summary>
		/// Example with Minimum 0 and Maximum 10: Value 12 becomes 10 when ClipValueToMinMax is
		/// true and 0 when it is false; Value -1 becomes 0 or 10. Assigning Value re-enters this
		/// method through ValueChangedCallback, and the nested call then finds Value in range.
		/// </summary>
		private void ClipValue()
		{
			if (!init) return;
			if (Value > Maximum)
			{
				Value = ClipValueToMinMax ? Maximum : Minimum;
			}
			else if (Value < Minimum)
			{
				Value = ClipValueToMinMax ? Minimum : Maximum;
			}
			// Once init is set, this runs on every change, including changes to Minimum or
			// Maximum; the sender is this control and the args are null.
			if (ValueChanged != null) ValueChanged(this, null);
		}

		public static readonly DependencyProperty ValueChangedProperty =
			DependencyProperty.Register("ValueChanged", typeof(RoutedEventHandler), typeof(DecimalUpDown), new PropertyMetadata(null));
		public RoutedEventHandler ValueChanged
		{
			get { return (RoutedEventHandler)GetValue(ValueChangedProperty); }
			set
			{
				// As with ButtonedEdit.Click, once a handler is stored, later assignments add to
				// it.
				if (ValueChanged == null)
				{
					SetValue(ValueChangedProperty, value);
				}
				else
				{
					SetValue(ValueChangedProperty, ValueChanged + value);
				}
			}
		}

		public static readonly DependencyProperty StepProperty =
			DependencyProperty.Register("Step", typeof(decimal), typeof(DecimalUpDown), new UIPropertyMetadata(decimal.One));

		public decimal Step
		{
			get { return (decimal)GetValue(StepProperty); }
			set { SetValue(StepProperty, value); }
		}

		public static readonly DependencyProperty EnableMouseWheelProperty =
			DependencyProperty.Register("EnableMouseWheel", typeof(bool), typeof(DecimalUpDown), new UIPropertyMetadata(true));
		public bool EnableMouseWheel
		{
			get { return (bool)GetValue(EnableMouseWheelProperty); }
			set { SetValue(EnableMouseWheelProperty, value); }
		}

		/// <summary>
		/// Converts between Value and the inner TextBox text, reading FormatString from the owning
		/// control on every call.
		/// </summary>
		public class FormatStringConverter : IValueConverter
		{
			DecimalUpDown c;
			public FormatStringConverter(DecimalUpDown c)
			{
				this.c = c;
			}

			public object Convert(object value, Type TargetType, object parameter, CultureInfo culture)
			{
				// With the default empty FormatString, the decimal passes through unformatted.
				// Otherwise FormatString is a composite format with the value as argument 0, for
				// example "{0:F2} mm" turns 3.5 into "3.50 mm", using the current culture.
				if (c.FormatString.IsNullOrEmpty()) return value;
				return string.Format(c.FormatString, (decimal)value);
			}

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			{
				// Returns, as a string, the first space-separated token that parses as a decimal
				// in the current culture after stripping. Example: "3.50 mm" gives "3.50", while
				// "mm" strips to empty and fails. If no token parses, the original text is
				// returned unchanged.
				foreach (string s in value.ToString().Split(' '))
				{
					// Strip out non numeric chars
					string result = RemoveInvalidChars(s);
					decimal dvalue;
					if (decimal.TryParse(result, out dvalue)) return result;
				}
				return value;// invalid
			}

			private string RemoveInvalidChars(string s)
			{
				string pattern = @"[^0-9.,E+-]"; // Only allow chars that may be part of a number
				return System.Text.RegularExpressions.Regex.Replace(s, pattern, "");
			}
		}

		/// <summary>
		/// With clipping on, a Value already at or above Maximum is not stepped, and an
		/// overshooting step is clamped by ClipValue, e.g. 9.5 + 1 with Maximum 10 ends at 10. With
		/// clipping off, the step always applies and ClipValue wraps, so 10 + 1 becomes Minimum.
		/// </summary>
		private void Incr()
		{
			if (Value < Maximum || !ClipValueToMinMax)
				Value += Step;
		}

		/// <summary>
		/// Mirror of Incr, checked against Minimum.
		/// </summary>
		private void Decr()
		{
			if (Value > Minimum || !ClipValueToMinMax)
				Value -= Step;
		}
	}
}
