/*
 * Turns a title function and an IniFile into display text for a multi-binding. It returns the
 * function's result only when there are exactly two values, a Func<IniFile, string> first and an
 * IniFile second. Any other input gives the localized "Edit..." text. Converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Utils.Controls
{
    public class MakeTitleTextConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type TargetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length == 2)
            {
                Func<IniFile, string> makeTitle = values[0] as Func<IniFile, string>;
                if (makeTitle != null)
                {
                    IniFile iniFile = values[1] as IniFile;
                    if (iniFile != null)
                    {
                        return makeTitle(iniFile);
                    }
                }
            }
            return Utils.Localization.T._("Edit...");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
