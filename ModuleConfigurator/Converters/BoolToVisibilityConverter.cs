/*
 * Maps a bool to a WPF Visibility for one-way bindings: true shows the element, and false
 * collapses it so it takes no layout space.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ModuleConfigurator.Converters
{
    internal class BoolToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects a bool; any other value throws on the cast.
            return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reverse conversion is not supported, so this converter only suits one-way bindings.
            throw new NotSupportedException();
        }

        #endregion
    }
}
