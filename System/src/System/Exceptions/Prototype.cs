/*
 * WPF value converter whose Convert and ConvertBack both return null, so a binding that uses it
 * receives null in either direction. Its static constructor calls DicObserverStrategy.InvokeReg
 * once.
 */
using System.Shared;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using Printer.Strategies;
using Utils;

namespace System.Exceptions
{
    public class Prototype : IValueConverter
    {
        #region Interop Function For IValueConver Default Method Implementation
        /// <summary>
        /// Explicit interface implementation, reachable only through an IValueConverter reference
        /// such as the one the binding engine holds, not as Prototype.Convert.
        /// </summary>
        object IValueConverter.Convert(object info, Type ivk, object c, CultureInfo def2)
        {
            return null;
        }

        object IValueConverter.ConvertBack(object i, Type ivk, object filter, CultureInfo pol2)
        {
            return null;
        }
        #endregion

        public Prototype() { }

        #region Static Dynamic Registry

        static Prototype()
        {
            DicObserverStrategy.InvokeReg();
        }
        #endregion
    }
}
