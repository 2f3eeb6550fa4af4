/*
 * Multi-binding converter that shows a password list as bullets when the flag is true, and passes
 * the text unchanged otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Utils.Controls
{
	public class PasswordListTextConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type TargetType, object parameter, CultureInfo culture)
		{
			if (values.Length == 2)
				if (values[0] is string)
					if (values[1] is bool)
					{
						var v = (string)values[0];
						bool p = (bool)values[1];
						if (p)
						{
							string res = "";
							// Line breaks are kept so lines stay in place: "ab\r\ncd" becomes
							// "●●\r\n●●".
							foreach (var ch in v) res += ch == '\n' || ch == '\r' ? ch : '●';
							return res;
						}
					}
			return values[0];
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// Writing back passes the text to the first source and leaves the flag binding
			// unchanged.
			return new[] { value, Binding.DoNothing };
		}
	}
}
