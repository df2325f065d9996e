/*
 * Holds saved module settings in XML form where each parameter carries a tag, an address and its
 * value as text. The container names the module type and version and keeps named groups of
 * parameters, with GroupNames as a separate list beside them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ModuleConfigurator.Storage
{
    [System.Serializable]
    public class SavingContainerForAddress : ISavingContainer
    {
        private string m_strComment;
        private string m_strModel;
        /// <summary>
        /// Both constructors create the lists, which have no setter and so are filled in place;
        /// Comment and Version stay null until set.
        /// </summary>
        public SavingContainerForAddress()
        {
            m_strModel = "";
            GroupNames = new List<string>();
            SavingGroups = new List<SavingGroupForAddress>();
        }

        public SavingContainerForAddress(string strModuleType)
        {
            m_strModel = strModuleType;
            GroupNames = new List<string>();
            SavingGroups = new List<SavingGroupForAddress>();
        }

        public List<SavingGroupForAddress> SavingGroups { get; }



        /// <summary>
        /// Model is written as the ModuleType element; Version and Comment keep their own names.
        /// </summary>
        [XmlElement("ModuleType")]
        public string Model
        {
            get { return m_strModel; }
            set { m_strModel = value; }
        }
        [XmlElement("Version")]
        public string Version { get; set; }

        public string Comment
        {
            get { return m_strComment; }
            set { m_strComment = value; }
        }



        public List<string> GroupNames { get; }

        [System.Serializable]
        public class TagValuePairForAddress
        {
            private string address;
            private string m_oValue;
            private string tag;

            public TagValuePairForAddress()
            {
                
            }

            /// <summary>
            /// Stores the three texts as given, with no check; the parameterless constructor leaves
            /// all of them null.
            /// </summary>
            public TagValuePairForAddress(string Tag, string Address, string oValue)
            {
                tag = Tag;
                address = Address;
                m_oValue = oValue;
            }

            [XmlAttribute("Tag")]
            public string Tag
            {
                get { return tag; }
                set { tag = value; }
            }

            [XmlAttribute("Address")]
            public string Address
            {
                get { return address; }
                set { address = value; }
            }

            /// <summary>
            /// The value is written as an attribute named BinaryValue, beside Tag and Address, so a
            /// parameter is one element with three attributes.
            /// </summary>
            [XmlAttribute("BinaryValue")]
            public string Value
            {
                get { return m_oValue; }
                set { m_oValue = value; }
            }
        }

        [System.Serializable]
        public class SavingGroupForAddress
        {
            private string m_strGroupName;
            public SavingGroupForAddress()
            {
                m_strGroupName = "";
                Parameters = new List<TagValuePairForAddress>();
            }

            [XmlAttribute]
            public string GroupName
            {
                get { return m_strGroupName; }
                set { m_strGroupName = value; }
            }

            /// <summary>
            /// Parameters are written inside a Parameters element, one Parameter element each.
            /// </summary>
            [XmlArray("Parameters")]
            [XmlArrayItem("Parameter")]
            public List<TagValuePairForAddress> Parameters { get; }
        }
    }
}
