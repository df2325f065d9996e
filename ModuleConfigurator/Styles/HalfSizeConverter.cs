/*
 * Halves a double in a one-way WPF binding, e.g. 300 becomes 150.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ModuleConfigurator.Styles
{
    public class HalfSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing means the bound value must be a double, otherwise InvalidCastException.
            return (double)value / 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
