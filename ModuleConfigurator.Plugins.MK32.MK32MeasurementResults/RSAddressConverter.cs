/*
 * Formats a parsed integer as its decimal value followed by a hex form of at least two digits.
 * Null or non-integer input gives null, and ConvertBack is not supported.
 */
using System;
using System.Windows.Data;

namespace ModuleConfigurator.Plugins.MK32.MK32MeasurementResults
{
    public class RsAddressConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            int intValue;
            if (int.TryParse(value.ToString(), out intValue))
                return $"{intValue} (0x{intValue:X2})";

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
