using System.Windows;

namespace Utils.Styles
{
	/// <summary>
	/// The measures of a custom window chrome. A host that draws its own chrome sets them and the
	/// RichMsgBox style hooks; the defaults are the system's caption and thin border.
	/// </summary>
	public class WindowChrome_Style
	{
		public enum WindowKind { Main, Dialog }

		public static WindowChrome_Style Instance { get; } = new WindowChrome_Style();

		public double CaptionHeight { get; set; } = SystemParameters.WindowCaptionHeight;

		public Thickness BorderThickness { get; set; } = new Thickness(SystemParameters.ThinVerticalBorderWidth, SystemParameters.ThinHorizontalBorderHeight,
			SystemParameters.ThinVerticalBorderWidth, SystemParameters.ThinHorizontalBorderHeight);
	}
}
