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
    /// Non-string values pass. Text must be bare hex digits from 0 to FFFF, with no "0x" and no
    /// spaces: "1A2B" passes, while "10000" and empty text fail.
    /// </summary>
    public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
    {
      var str = value as string;
      UInt16 temp;
      return str == null || UInt16.TryParse(str, System.Globalization.NumberStyles.AllowHexSpecifier, null, out temp) ? ValidationResult.ValidResult : new ValidationResult(false, Properties.Resources.AddressHexValidation_PleaseEnterAddressInHex);
    }
  }
}
