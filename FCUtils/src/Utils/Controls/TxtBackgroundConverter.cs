using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Utils.Controls
{
	/// <summary>
	/// Converts a boolean into a background brush: transparent when true, the default background otherwise.
	/// </summary>
	public class TxtBackgroundConverter: IValueConverter
	{
		/// <summary>
		/// Set from outside; null until assigned, in which case false values yield no background.
		/// </summary>
		public static object defBackground;
		public System.Object Convert(System.Object value, System.Type TargetType, System.Object parameter, System.Globalization.CultureInfo culture)
		{
			// Throws if the bound value is not a bool.
			if(!(bool)value)
				return defBackground;

			return System.Windows.Media.Brushes.Transparent;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
