using System;
using System.Globalization;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
    /// <summary>
    /// A ParameterFormat of the layout; each property is set from the child element of its name.
    /// The shown value is y = Coeff_A * x + Coeff_B of the module's value x.
    /// </summary>
    public class XmlFormatMeasure : IFormatMeasure
    {
        /// <summary>
        /// A .NET numeric format, e.g. "0.00"; one starting with X shows the value in hex.
        /// </summary>
        public string StringFormat { get; set; }
        public string UnitMeasure { get; set; }
        public double? Coeff_A { get; set; }
        public double? Coeff_B { get; set; }
        public double? MaxValue { get; set; }
        public double? MinValue { get; set; }

        public string GetStringValue(double value)
        {
            if (string.IsNullOrEmpty(StringFormat)) return value.ToString("G15", CultureInfo.CurrentCulture);
            if (char.ToUpperInvariant(StringFormat[0]) == 'X') return ((long)Math.Round(value)).ToString(StringFormat, CultureInfo.CurrentCulture);
            return value.ToString(StringFormat, CultureInfo.CurrentCulture);
        }

        public EValueAdmission IsAdmissible(double value)
        {
            if (value < MinValue) return EValueAdmission.Less;
            return value > MaxValue ? EValueAdmission.Greater : EValueAdmission.Normal;
        }

        public double ScaleValue(double value)
        {
            return (Coeff_A ?? 1) * value + (Coeff_B ?? 0);
        }

        public double UnScaleValue(double value)
        {
            return (value - (Coeff_B ?? 0)) / (Coeff_A ?? 1);
        }
    }
}
