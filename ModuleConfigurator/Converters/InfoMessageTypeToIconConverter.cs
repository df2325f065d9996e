/*
 * Picks the icon for an EInfoMessageType from a new Icons instance, built on each call. Error and
 * Warning get their own icons. Info, any other enum value, and input that is not that enum (null
 * included) all fall back to the Information icon.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Styles;

namespace ModuleConfigurator.Converters {
    internal class InfoMessageTypeToIconConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var icons = new Icons();
            if (!(value is EInfoMessageType))
                return icons.Information;
            switch ((EInfoMessageType) value) {
                case EInfoMessageType.Error:
                    return icons.Error;
                case EInfoMessageType.Info:
                    return icons.Information;
                case EInfoMessageType.Warning:
                    return icons.Warning;
                default:
                    return icons.Information;
            }
        }

        /// <summary>
        /// Only one direction is supported: the icon can't be turned back into a message type, so
        /// this returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
