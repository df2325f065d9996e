/*
 * A node of the parameter tree that the XML parser and provider fill and then reshape. Public
 * members expose read-only views over internal lists. The parent link, the tag path and split
 * column groups are set afterwards by the provider's post-processing.
 */
using System.Collections.Generic;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
	public class XmlParameterGroup : IParameterGroup
	{
		internal int TableId { get; set; }
		internal int LevelNumber { get; set; }
		internal int RowNumber { get; set; }
		internal Separator LastSeparator { get; set; }
		//здесь хранятся параметры видимые только данной группе параметров
		public bool IsPrivateVisibleOnly { get; set; }

		public string Name { get; set; }
		public string Description { get; set; }
		public string Tag { get; set; }
		public string GuiPluginName { get; set; }
		public int? Address { get; set; }
		/// <summary>
		/// Defaults to true unless the parser sets it.
		/// </summary>
		public bool AddressUseHex { get; set; } = true;
		public int? Length { get; set; }
		public ETableView TableView { get; set; }
		public int? SplitColumnsNumber { get; set; }
		public int? ColumnWidth { get; set; }

		public ESplitColumnsView SplitColumnsView { get; set; }
		public bool SkipGlobalCommands { get; set; }

		/// <summary>
		/// Null for the root group, which never gets a parent assigned.
		/// </summary>
		public IParameterGroup ParentGroup => InternalParentGroup;
		public EDisplayMode DisplayMode { get; set; }
		public bool IsRefreshing { get; set; }


		public bool IsPrivateWriteAccess { get; set; }


		public IAvailabilityChecker FirmWareAvailabilityChecker
		{
			get; set;
		}

		internal XmlParameterGroup InternalParentGroup;

		/// <summary>
		/// Child, command and parameter lists start empty. The provider may replace the command
		/// list with one shared by several split groups.
		/// </summary>
		internal List<XmlParameterGroup> InternalChildGroups = new List<XmlParameterGroup>();
		public IEnumerable<IModuleCommand> Commands => InternalCommands;
		public IEnumerable<IParameterGroup> ChildGroups => InternalChildGroups;
		public IEnumerable<IParameter> Parameters => InternalParameters;
		internal List<XmlModuleCommand> InternalCommands = new List<XmlModuleCommand>();
		internal List<XmlParameter> InternalParameters = new List<XmlParameter>();
		/// <summary>
		/// Dotted path of tags from the root, set by the provider after parsing.
		/// </summary>
		public string TagsPath { get; set; }

		
	}
}
