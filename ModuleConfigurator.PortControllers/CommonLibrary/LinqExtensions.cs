using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ModuleConfigurator.CommonLibrary
{
    public static class LinqExtensions
    {
        /// <summary>
        /// Sorts by the text of the named property, comparing runs of digits as numbers, so COM2
        /// comes before COM10.
        /// </summary>
        public static IEnumerable<T> OrderByNatural<T>(this IEnumerable<T> source, string propertyName)
        {
            var property = typeof(T).GetProperty(propertyName);
            Func<T, string> key = x => property.GetValue(x)?.ToString() ?? "";
            return source.OrderBy(x => Regex.Replace(key(x), @"\d+", m => m.Value.PadLeft(20, '0')), StringComparer.OrdinalIgnoreCase);
        }
    }
}
