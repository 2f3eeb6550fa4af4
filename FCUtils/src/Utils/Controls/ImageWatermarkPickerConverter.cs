/*
 * Multi-value converter that passes a single string through, for bindings that only flow from
 * source to target.
 */
namespace Utils.Controls {
	using System;
	using System.Windows;
	using System.Windows.Data;

	public class ImageWatermarkPickerConverter: IMultiValueConverter {
		public object Convert(object[] values, Type TargetType, object parameter, System.Globalization.CultureInfo culture) {
			// Exactly one bound value of type string is returned unchanged. No values, several
			// values or a non-string give UnsetValue, so the binding uses its fallback value.
			if(values.Length == 1) {
				if(values[0] is string)
					return values[0];
			}
			return DependencyProperty.UnsetValue;
		}
		/// <summary>
		/// Always throws, so a binding that uses this converter cannot write back to its sources.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
