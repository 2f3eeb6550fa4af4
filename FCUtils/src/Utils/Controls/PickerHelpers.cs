using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace Utils.Controls
{
	/// <summary>
	/// Joins a picker combo box to the parts of its template: a click on the drop-down part opens
	/// or closes the popup, and the popup stays open while its own editors have the focus.
	/// </summary>
	public class ComboBoxPickerHelper
	{
		private ComboBox combo;
		private Popup popup;

		public void Set(ComboBox combo, string popupPartName, string dropDownPartName)
		{
			this.combo = combo;
			combo.ApplyTemplate();
			popup = combo.Template?.FindName(popupPartName, combo) as Popup;
			if (combo.Template?.FindName(dropDownPartName, combo) is UIElement dropDown && !(dropDown is ToggleButton))
				dropDown.PreviewMouseLeftButtonDown += DropDown_MouseDown;
			if (popup != null)
				popup.StaysOpen = true;
		}

		private void DropDown_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Clicks inside the popup belong to its own controls.
			if (popup?.Child?.IsMouseOver == true)
				return;
			combo.IsDropDownOpen = !combo.IsDropDownOpen;
			e.Handled = true;
		}
	}

	/// <summary>A find bar for a rich text box: Ctrl+F on the host shows it, Enter finds the next match.</summary>
	public class FindReplace : UserControl
	{
		private readonly TextBox text = new TextBox { MinWidth = 160, Margin = new Thickness(2) };
		private RichTextBox target;

		public FindReplace()
		{
			Visibility = Visibility.Collapsed;
			var next = new Button { Content = Localization.T._("Find next"), Margin = new Thickness(2) };
			var close = new Button { Content = "x", Margin = new Thickness(2), MinWidth = 20 };
			next.Click += (s, e) => FindNext();
			close.Click += (s, e) => Visibility = Visibility.Collapsed;
			text.KeyDown += (s, e) =>
			{
				if (e.Key == Key.Enter)
					FindNext();
				else if (e.Key == Key.Escape)
					Visibility = Visibility.Collapsed;
			};
			var panel = new StackPanel { Orientation = Orientation.Horizontal };
			panel.Children.Add(text);
			panel.Children.Add(next);
			panel.Children.Add(close);
			Content = panel;
		}

		public void Connect(FrameworkElement host, RichTextBox target)
		{
			this.target = target;
			host.PreviewKeyDown += (s, e) =>
			{
				if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control)
				{
					Visibility = Visibility.Visible;
					text.Focus();
					text.SelectAll();
					e.Handled = true;
				}
			};
		}

		/// <summary>Selects the next match after the selection, wrapping round to the start once.</summary>
		public bool FindNext()
		{
			if (target == null || text.Text.Length == 0)
				return false;
			var doc = target.Document;
			foreach (var from in new[] { target.Selection.End, doc.ContentStart })
			{
				for (var p = from; p != null && p.CompareTo(doc.ContentEnd) < 0; p = p.GetNextContextPosition(LogicalDirection.Forward))
				{
					if (p.GetPointerContext(LogicalDirection.Forward) != TextPointerContext.Text)
						continue;
					var run = p.GetTextInRun(LogicalDirection.Forward);
					int i = run.IndexOf(text.Text, StringComparison.CurrentCultureIgnoreCase);
					if (i >= 0)
					{
						var start = p.GetPositionAtOffset(i);
						target.Selection.Select(start, start.GetPositionAtOffset(text.Text.Length));
						target.Focus();
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>A time span typed as [d.]hh:mm:ss; a valid change raises TimeSelectedChanged.</summary>
	public class TimeSpanPicker : TextBox
	{
		public static readonly RoutedEvent TimeSelectedChangedEvent = EventManager.RegisterRoutedEvent(
			"TimeSelectedChanged", RoutingStrategy.Bubble, typeof(EventHandler<TimeSelectedChangedRoutedEventArgs>), typeof(TimeSpanPicker));

		public event EventHandler<TimeSelectedChangedRoutedEventArgs> TimeSelectedChanged
		{
			add { AddHandler(TimeSelectedChangedEvent, value); }
			remove { RemoveHandler(TimeSelectedChangedEvent, value); }
		}

		public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register("SelectedTime", typeof(TimeSpan), typeof(TimeSpanPicker),
			new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				(d, e) => ((TimeSpanPicker)d).Text = ((TimeSpan)e.NewValue).ToString()));

		public TimeSpan SelectedTime
		{
			get { return (TimeSpan)GetValue(SelectedTimeProperty); }
			set { SetValue(SelectedTimeProperty, value); }
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			var old = SelectedTime;
			if (TimeSpan.TryParse(Text, out var t) && t != old)
			{
				SelectedTime = t;
				RaiseEvent(new TimeSelectedChangedRoutedEventArgs(TimeSelectedChangedEvent) { NewTime = t, OldTime = old });
			}
		}
	}
}
