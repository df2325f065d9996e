using System.Collections.Generic;
using ModuleConfigurator.Interfaces;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
    /// <summary>
    /// A SavingGroup of the layout: its name and the tag paths of the categories it saves.
    /// </summary>
    public class XmlSavingGroupInfo : ISavingGroupInfo
    {
        public XmlSavingGroupInfo(string name, IEnumerable<string> tagPaths)
        {
            Name = name;
            TagPaths = tagPaths;
        }

        public string Name { get; }

        public IEnumerable<string> TagPaths { get; }
    }
}
