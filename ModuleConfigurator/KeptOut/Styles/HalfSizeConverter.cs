/*
 * Halves a bound double value for one-way bindings only.
 */
using System;
using System.Windows.Data;

namespace ModuleConfigurator.Styles
{
    public class HalfSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unbox requires a boxed double, so null or an int throws; for example, 120.0
            // becomes 60.0.
            return (double) value/2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
