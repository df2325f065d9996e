/*
 * Holds the header data of one XML module layout: name, description, icon, version, source file
 * path, signature check result, equipment name and communicator settings, read without parsing the
 * full layout.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.XmlModuleConfigurationsProvider.Properties;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
	public class XmlModuleConfigurationInfo: IModuleLayoutInfo
	{
		public XmlModuleConfigurationInfo()
		{
		}

		[Localizable(true)]
		public XmlModuleConfigurationInfo(string name, string description, object icon, string fileName, string xmlVersion, bool signatureIsValid, string equipmentName)
		{
			Name = name;
			Description = description;
			IconName = icon;
			FileName = fileName;
			Version = xmlVersion;
			SignatureIsValid = signatureIsValid;
			// An empty or null equipment name is replaced by the localized "no category" text.
			EquipmentName = string.IsNullOrEmpty(equipmentName) ? Resources.NoCategory : equipmentName;
		}

		/// <summary>
		/// The provider uses FileName to load the full layout once it has matched this info to a
		/// known file.
		/// </summary>
		public string FileName { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public object IconName { get; set; }
		public string Version { get; set; }

		/// <summary>
		/// Starts as an empty list; the provider replaces it with its own list, and Communications
		/// exposes whichever list is assigned.
		/// </summary>
		internal List<XmlCommunicationInfo> InternalCommunications = new List<XmlCommunicationInfo>();
		public IEnumerable<ICommunicationInfo> Communications => InternalCommunications;
		public ICommunicationInfo SelectedCommunication { get; set; }

		public string EquipmentName { get; set; }

		public bool SignatureIsValid { get; set; }

	
	}
}
