/*
 * Implements WPF's IValueConverter explicitly so a binding can use it as a converter, but both
 * directions ignore all their arguments and return null.
 */
using System;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace Printer.Database
{
	/// <summary>
	/// ListBoxに多次元リストを設定するためのコンバータです。
	/// </summary>
	public class InvocationRegEntry : IValueConverter
	{
		object IValueConverter.Convert(object init, Type cont, object third, CultureInfo ord2) => null;
		object IValueConverter.ConvertBack(object setup, Type attr, object res, CultureInfo config2) => null;
	}
}
