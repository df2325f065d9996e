using System.Collections.Generic;
using System.Linq;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.XmlModuleConfigurationsProviderDataTypes.DataTypes
{
    /// <summary>
    /// A word of named fields, each an enum over the union's base type; Keys and Values list the
    /// fields in the order they were added.
    /// </summary>
    public class UnionDataType : DataType
    {
        private readonly OrderedDictionary<string, EnumDataType> fields = new OrderedDictionary<string, EnumDataType>();

        public UnionDataType(EBaseType baseType) : base(baseType)
        {
        }

        public UnionDataType(EBaseType baseType, string guiCell) : base(baseType, guiCell)
        {
        }

        public IEnumerable<string> Keys => fields.Keys;

        public IEnumerable<EnumDataType> Values => fields.Values;

        public void Add(string name, EnumDataType field)
        {
            fields.Add(name, field);
        }

        public override void FilterByVersion(IVersion version)
        {
            foreach (var field in fields.Values)
                field.FilterByVersion(version);
        }

        public override bool IsEqualByVersion(IVersion version1, IVersion version2)
        {
            return fields.Values.All(x => x.IsEqualByVersion(version1, version2));
        }
    }
}
