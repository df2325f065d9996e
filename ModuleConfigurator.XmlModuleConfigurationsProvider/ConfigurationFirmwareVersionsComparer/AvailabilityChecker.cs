using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ModuleConfigurator.Interfaces;

namespace ModuleConfigurator.ConfigurationFirmwareVersionsComparer
{
    /// <summary>
    /// The FirmWareVisibility of a layout item: firmware versions separated by ';', each a number
    /// or a range "from-to" whose ends may be left open, e.g. "100;200-299;305-". Empty or missing
    /// means every version.
    /// </summary>
    public class AvailabilityChecker : IAvailabilityChecker
    {
        private readonly List<Tuple<double, double>> ranges = new List<Tuple<double, double>>();

        public AvailabilityChecker(string firmWareVisibility)
        {
            if (string.IsNullOrWhiteSpace(firmWareVisibility)) return;
            foreach (var item in firmWareVisibility.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var bounds = item.Split(new[] { '-' }, 2);
                var from = ParseBound(bounds[0], double.MinValue);
                ranges.Add(Tuple.Create(from, bounds.Length == 1 ? from : ParseBound(bounds[1], double.MaxValue)));
            }
        }

        public bool Check(double version)
        {
            return ranges.Count == 0 || ranges.Any(x => version >= x.Item1 && version <= x.Item2);
        }

        private static double ParseBound(string text, double openValue)
        {
            return string.IsNullOrWhiteSpace(text) ? openValue : double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
