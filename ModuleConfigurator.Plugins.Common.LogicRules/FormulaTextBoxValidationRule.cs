/*
 * Checks the length of a WPF input value against optional bounds and reports ErrorMessage when the
 * value falls outside them.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace ModuleConfigurator.Plugins.Common.LogicRules
{
    public class FormulaTextBoxValidationRule : ValidationRule
    {
        public int MinimumLength { get; set; } = -1;

        public int MaximumLength { get; set; } = -1;

        public string ErrorMessage { get; set; }

        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            string inputString = (value ?? string.Empty).ToString();
            // Null counts as empty. The default -1 disables both bounds, since no length is below
            // -1 and only a positive maximum is applied. For example, with MinimumLength 1 an
            // empty box fails.
            if (inputString.Length < MinimumLength ||
                (MaximumLength > 0 && inputString.Length > MaximumLength)
                )
            {
                result = new ValidationResult(false, ErrorMessage);
            }

            return result;
        }
    }
}
