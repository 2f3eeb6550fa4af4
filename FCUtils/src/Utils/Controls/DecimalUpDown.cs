/*
 * Completes DecimalUpDown with its template wiring and input handling. OnApplyTemplate finds the
 * up and down repeat buttons and the inner TextBox, binds the text two-way to Value through
 * FormatStringConverter, hooks the mouse wheel and the arrow and page keys, and sets init last so
 * that clipping starts. Button, wheel and key input all go through Incr and Decr. The computed
 * enabled and fill properties are refreshed by the empty-name PropertyChanged that the control
 * raises.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media;

namespace Utils.Controls
{
	public partial class DecimalUpDown
	{
		//Change Text -> Value
		public void RefreshValueFromTextBox()
		{
			// Parses the whole text in the current culture, so formatted text such as "3.50 mm"
			// fails and leaves Value as it is; Text_txt exists only after the template has been
			// applied.
			if (decimal.TryParse(Text_txt.Text, out decimal v))
			{
				if (Value != v) Value = v;
			}
		}

		#region IsUp(Down)BtnEnabled revert: can decrease (increase)
		/// <summary>
		/// With clipping off, both buttons stay enabled whenever the control is; with it on, the up
		/// button greys out only when Value equals Maximum exactly.
		/// </summary>
		public bool IsUpBtnEnabled => IsEnabled && (!ClipValueToMinMax || Value != Maximum);
		public bool IsDownBtnEnabled => IsEnabled && (!ClipValueToMinMax || Value != Minimum);

		private SolidColorBrush blackBrush = new SolidColorBrush(Func.ToColor(0xFF606060));
		public SolidColorBrush UpBtnPathFill => IsUpBtnEnabled ? blackBrush : Brushes.DarkGray;
		public SolidColorBrush DownBtnPathFill => IsDownBtnEnabled ? blackBrush : Brushes.DarkGray;

		#endregion

		#region OnApplyTemplate / init

		TextBox Text_txt;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			//	up & down buttons
			RepeatButton BtnUp = Template.FindName("PART_UpButton", this) as RepeatButton;
			RepeatButton BtnDown = Template.FindName("PART_DownButton", this) as RepeatButton;
			BtnUp.Click += BtnUp_Click;
			BtnDown.Click += BtnDown_Click;
			//	value
			Text_txt = Template.FindName("Text_txt", this) as TextBox;
			// The binding reaches the control as an ancestor and pushes every keystroke back
			// through ConvertBack.
			Binding sourceBinding = new Binding("Value")
			{
				RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DecimalUpDown), 1),
				Converter = new FormatStringConverter(this),
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
			Text_txt.SetBinding(TextBox.TextProperty, sourceBinding);
			//	wheel
			if (EnableMouseWheel) Text_txt.PreviewMouseWheel += Text_PreviewMouseWheel;
			Text_txt.PreviewKeyDown += Text_PreviewKeyDown;

			IsEnabledChanged += (s, e) => OnPropertyChanged("");// No property name means all properties changed to the CLR, see PropertyChangedEventArgs documentation

			init = true;
		}

		private void BtnUp_Click(object sender, RoutedEventArgs e)
		{
			RepeatButton rb = sender as RepeatButton;
			if (rb != null && !rb.Focusable)
				Value = Str2Value(Text_txt.Text, Value);      // for speed throw parsing only valid value  
			Incr();
		}

		private void BtnDown_Click(object sender, RoutedEventArgs e)
		{
			RepeatButton rb = sender as RepeatButton;
			if (rb != null && !rb.Focusable)
				Value = Str2Value(Text_txt.Text, Value);      // for speed throw parsing only valid value  
			Decr();
		}

		private void Text_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (e.Delta > 0) { Incr(); } else { Decr(); }
		}

		private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = false;
			switch (e.Key)
			{
				case Key.Up: Incr(); e.Handled = true; break;
				case Key.Down: Decr(); e.Handled = true; break;
				// PageUp and PageDown take four steps, each checked by Incr or Decr, so with Value
				// 8, Maximum 10 and Step 1, PageUp stops at 10.
				case Key.PageUp: for (int i = 0; i < 4; i++) Incr(); e.Handled = true; break;
				case Key.PageDown: for (int i = 0; i < 4; i++) Decr(); e.Handled = true; break;
			}
		}

		/// <summary>
		/// Unlike ConvertBack, tokens are not stripped, so "3.50 mm" yields 3.50 but "$3" falls
		/// back to def.
		/// </summary>
		private decimal Str2Value(string str, decimal def)
		{
			foreach (string s in str.ToString().Split(' '))
			{
				if (decimal.TryParse(s, out decimal value))
				{
					return value;
				}
			}
			return def;
		}

		#endregion
	}
}
