using System; using System.Collections.Generic;
using ModuleConfigurator.Interfaces; using ModuleConfigurator.Interfaces.Configurations;
namespace ModuleConfigurator.XmlModuleConfigurationsProvider {
  public static class XmlConstants { public const int AddressMultiplicator = 2; }
  public static class XmlConfigurationParser { public static int ParseHexOrDecValue(string s, out bool isHex){isHex=false;return 0;} public static string GetAddressAsString(IRegister r)=>""; public static string GetAddressAsString(int a, bool h)=>""; }
  public class XmlRegister : IRegister { public XmlRegister(int a, bool h, int s){} public XmlRegister(int a, int s, ERegisterAccessMode m){} public event Action<IRegister> ContentChanged; public int Address=>0; public bool AddressUseHex{get;set;} public int Size=>0; public byte[] Content=>null; public ERegisterAccessMode AccessMode=>0; public void CopyToContent(int a, byte[] d, bool f){} }
  public class XmlModuleConfigurationInfo { public bool SignatureIsValid {get;set;} }
  public class XmlFirmwareVersion : IVersion { public XmlFirmwareVersion(string t, ushort n){} public string Title=>""; public double Version=>0; }
  public class XmlSavingGroupInfo : ISavingGroupInfo { public XmlSavingGroupInfo(string n, IEnumerable<string> t){} public string Name=>""; public IEnumerable<string> TagPaths=>null; }
  public class XmlConfigurationsProvider { public static bool EnableTableAsCombobox(IParameterGroup g)=>false; }
}
namespace ModuleConfigurator.XmlModuleConfigurationsProvider.Properties { public class Resources { public static string NoCategory=>""; } }
namespace ModuleConfigurator.XmlModuleConfigurationsProvider.ReportGenerator { public class ReportGenerator : IReportGenerator { public ReportGenerator(string f){} public IReportGenerateState Generate(IModuleLayout c, IEnumerable<IParameterGroup> g)=>null; } }
namespace ModuleConfigurator.ConfigurationFirmwareVersionsComparer {
  public class FirmwareVersionsComparer { public void SetConfiguration(IModuleLayout l){} public FirmwareVersionsCompareResult Compare(IVersion a, IVersion b)=>null; }
  public class FirmwareVersionsCompareResult { public List<IParameter> NewParameters, OldParameters, ChangedParameters; public List<IModuleCommand> NewCommands, OldCommands; }
}
namespace ModuleConfigurator.XmlModuleConfigurationsProviderDataTypes.DataTypes {
  public class DataType : IDataType { public DataType(EBaseType b){} public EBaseType BaseType=>0; public string CellTypeName=>""; public void FilterByVersion(IVersion v){} public bool IsEqualByVersion(IVersion a, IVersion b)=>true; public int GetByteLength()=>2; public Type GetBaseType()=>null; public object GetMinValue()=>null; public object DefaultValue(int l, int s)=>null; public object FetchValue(byte[] d, int s)=>null; public void CommitValue(object v, byte[] d, int i){} public string ConvertToString(object o, IFormatMeasure f)=>""; public bool TryParse(string s, IFormatMeasure f, out object v){v=null;return true;} public TypeCode GetBaseTypeCode()=>0; public object Parse(string s, IFormatMeasure f)=>null; public bool IsEqualsValues(object a, object b)=>true; public object Clone()=>this; }
  public class EnumDataType : DataType { public EnumDataType(EBaseType b):base(b){} public int? BitOffset{get;set;} public int? BitLength{get;set;} }
}
