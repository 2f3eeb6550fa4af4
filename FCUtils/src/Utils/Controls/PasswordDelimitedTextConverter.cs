/*
 * Multi-binding converter that turns a newline-separated password list and a hide flag into a
 * one-line summary: bullets for each password when hidden, quoted comma-separated passwords
 * otherwise.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using Utils.Localization;

namespace Utils.Controls
{
	public class PasswordDelimitedTextConverter : IMultiValueConverter
	{
		private string Security(string str)
		{
			return new string('●', str.Length);
		}

		public object Convert(object[] values, Type TargetType, object parameter, CultureInfo culture)
		{
			if (values.Length == 2)
				if (values[0] is string)
					if (values[1] is bool)
					{
						var v = (string)values[0];
						bool hide = (bool)values[1];
						if (v.IsNullOrEmpty())
							return T._("Enter password list here...", "");
						// Splitting on \n and trimming also removes \r; blank lines are dropped.
						// Example: "ab\r\ncde" gives "●● ●●● " when hidden, or "ab", "cde" in
						// quotes when shown.
						var parts = v.Split('\n').Select(p => p.Trim()).Where(p => !p.IsNullOrEmpty()).ToList();
						if (parts.IsNullOrEmpty()) return v;
						string res = "";
						if (hide)
							parts.ForEach(x => { res += Security(x) + " "; });
						else
							res = '\"' + string.Join("\", \"", parts) + '\"';
						return res;
					}
			return values[0];
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// The converter is for display only; writing back through it throws.
			throw new NotSupportedException();
		}
	}
}
