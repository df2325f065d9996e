/*
 * Holds saved module settings for XML serialization: a container names the module type and keeps
 * groups, each a named list of tag and value pairs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ModuleConfigurator.Storage
{
    [System.Serializable]
    public class SavingContainer : ISavingContainer
    {
        public SavingContainer(string strModuleType)
        {
            Model = strModuleType;
            GroupNames = new List<string>();
            SavingGroups = new List<SavingGroup>();
        }

        public SavingContainer()
        {
            Model = "";
            GroupNames = new List<string>();
            SavingGroups = new List<SavingGroup>();
        }

        /// <summary>
        /// This list and GroupNames are created in each constructor and have no setter, so they are
        /// filled in place rather than replaced.
        /// </summary>
        public List<SavingGroup> SavingGroups { get; }



        /// <summary>
        /// Written under the element name ModuleType rather than Model.
        /// </summary>
        [XmlElement("ModuleType")]
        public string Model { get; set; }
        public string Comment { get; set; }
        public List<string> GroupNames { get; }
        public string Version { get; set; }

        [System.Serializable]
        public class TagValuePair
        {
            /// <summary>
            /// The empty constructor lets XmlSerializer create instances.
            /// </summary>
            public TagValuePair()
            {
                
            }

            public TagValuePair(string tag, object value)
            {
                Tag = tag;
                Value = value;
            }
            /// <summary>
            /// Tag is written as an XML attribute; Value, typed object, is written as a child
            /// element.
            /// </summary>
            [XmlAttribute("Tag")]
            public string Tag { get; set; }

            public object Value { get; set; }
        }

        [System.Serializable]
        public class SavingGroup
        {
            public SavingGroup()
            {
                GroupName = "";
                Parameters = new List<TagValuePair>();
            }

            [XmlAttribute]
            public string GroupName { get; set; }

            [XmlArray("Parameters")]
            [XmlArrayItem("Parameter")]
            public List<TagValuePair> Parameters { get; }
        }
    }
}
