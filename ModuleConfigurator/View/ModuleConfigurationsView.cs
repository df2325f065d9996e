using System;
using System.Windows;
using System.Windows.Controls;
using ModuleConfigurator.Common.MVVM;

namespace ModuleConfigurator.View
{

  public partial class ModuleConfigurationsView : ResourceDictionary
  {
    public ModuleConfigurationsView()
    {
      InitializeComponent();
    }
  }

  public class AddressHexValidation : ValidationRule
  {
    /// <summary>
    /// Non-string values pass. Text must be an address from 0 to FFFF as ParseHexOrDecValue reads
    /// it, hex after "0x" or else decimal, with no spaces: "0x1A2B" and "6699" pass, while "1A2B",
    /// "0x10000" and empty text fail.
    /// </summary>
    public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
    {
      var str = value as string;
      var isHex = str != null && str.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
      return str == null || UInt16.TryParse(isHex ? str.Substring(2) : str, isHex ? System.Globalization.NumberStyles.AllowHexSpecifier : System.Globalization.NumberStyles.None, null, out _) ? ValidationResult.ValidResult : new ValidationResult(false, Properties.Resources.AddressHexValidation_PleaseEnterAddressInHex);
    }
  }
}
