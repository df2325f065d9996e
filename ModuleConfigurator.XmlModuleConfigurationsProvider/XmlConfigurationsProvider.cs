/*
 * Builds module layouts from XML files. GetModuleLayoutInfosWithOld scans FullDir (or its en-US
 * subfolder) once, reads only the head of each file for name, version, description and
 * communicator settings, and caches the list. CreateModuleLayout maps an info back to its file
 * path. GetModuleLayout then expands includes, validates the text against the XSD and dispatches
 * each element to parsing. It then post-processes the parameter tree in a fixed order and joins
 * parameters that describe the same register. Parse errors and schema messages go through the
 * visual controller, so SetVisualController needs to run before either can occur.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using NLog;
using ModuleConfigurator.ConfigurationFirmwareVersionsComparer;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.XmlModuleConfigurationsProvider.Entities;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
	/// <summary>
	/// Lists XML module layouts from FullDir and builds full layouts from them. The list is read
	/// once per folder and cached, so files added later to that folder are not seen; setting
	/// FullDir drops it.
	/// </summary>
	public partial class XmlConfigurationsProvider : IModuleLayoutsProvider
	{
		/// <summary>
		/// Limit for the Auto split view: a table with more child groups than this is shown as a
		/// combobox, e.g. 33 groups give a combobox and 32 do not.
		/// </summary>
		public const int BuildTableAsNodesMaxGroupsLength = 32;
		private readonly Logger logger = LogManager.GetCurrentClassLogger();
		private IVisualController visualController;
		/// <summary>
		/// Cached layout list; null means the folder has not been read yet.
		/// </summary>
		private List<XmlModuleConfigurationInfo> xmlModuleConfigurationInfos;
		private string fullDir;
		public XmlConfigurationsProvider(string fullDir)
		{
			FullDir = fullDir;
			// The schema path is taken next to the executing assembly; if that directory can't be
			// resolved, XsdSchemaPath stays unset.
			var executableDirectory = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory;
			if (executableDirectory == null)
			{
				return;
			}

			var executableDirectoryFullName = executableDirectory.FullName;
			XsdSchemaPath = Path.Combine(executableDirectoryFullName, XmlConstants.XsdSchemaFilePath);
		}

		/// <summary>
		///     Задает схему данных для проверки входных файлов.
		/// </summary>
		public string XsdSchemaPath { get; set; }

		public string FullDir
		{
			get => fullDir;
			// Dropping the cache makes the next list request rescan the new folder.
			set { fullDir = value; xmlModuleConfigurationInfos = null; }
		}

		public string Name => "XML-provider";

		public IEnumerable<IModuleLayoutInfo> GetModuleLayoutInfos()
		{
			return GetModuleLayoutInfosWithOld().Where(x => x.Version != "0.0.0.1");
		}

		public IModuleLayout CreateModuleLayout(IModuleLayoutInfo moduleConfigurationInfo)
		{
			if (moduleConfigurationInfo == null)
			{
				throw new ArgumentNullException(nameof(moduleConfigurationInfo));
			}

			// Null when no cached entry matches the given info.
			var curPath = GetFileNameByModuleConfigurationInfo(moduleConfigurationInfo);
			return GetModuleLayout(curPath);
		}


		public IModuleLayout GetModuleLayout(string path)
		{
			var sc = new XmlSchemaSet();
			// Because a ValidationEventHandler is attached, schema violations are reported to
			// ProcessValidationEvent and do not stop reading.
			sc.Add("http://tempuri.org/ModuleTuningLayout.xsd", XsdSchemaPath);
			var readerSettings = new XmlReaderSettings
			{
				ConformanceLevel = ConformanceLevel.Document,
				IgnoreWhitespace = true,
				IgnoreComments = true,
				ValidationType = ValidationType.Schema,
				Schemas = sc
			};
			readerSettings.ValidationEventHandler += ProcessValidationEvent;
			// The signature is checked on the raw file at path, before include expansion. The
			// object is created before parsing so that a failure still returns a layout.
			var configurationResult =
				new ModuleConfiguration
				{
					InternalModuleInfo = { SignatureIsValid = XmlSignChecker.CheckXmlSign(Properties.Resources.PublicKey, path) }
				}
				;//на тот случай, если в файле произойдут ошибки, то создаем пустые объекты
			// Includes are expanded first, so validation and parsing see the merged text.
			var fileText = ConfigurationFileIncludeAggregator.Aggregate(path);
			var sr = new StringReader(fileText);
			try
			{
				using (var reader = XmlReader.Create(sr, readerSettings))
				{
					while (reader.Read())
					{
						// Only start elements are dispatched; end tags and text nodes fall
						// through.
						if (!reader.IsStartElement())
							continue;
						switch (reader.Name)
						{
							case "ModuleLayout":

								configurationResult.InternalModuleInfo.Name = reader.GetAttribute("Model");
								configurationResult.InternalModuleInfo.IconName = reader.GetAttribute("Icon");
								configurationResult.InternalModuleInfo.EquipmentName = reader.GetAttribute("EquipmentName");

								// A missing RefreshPeriod keeps the default period.
								var refreshPeriod = reader.GetAttribute("RefreshPeriod");
								if (refreshPeriod != null)
									configurationResult.InternalRefreshPeriod = Convert.ToInt32(refreshPeriod);
								configurationResult.InternalFirmwareTagName = reader.GetAttribute("FirmWareTagName");
								configurationResult.InternalModuleNumberTagName = reader.GetAttribute("ModuleNumberTagName");

								#region  Interfaces

								//MC-01 communicator

								var protocol = reader.GetAttribute("Interface");
								// Address goes through the hex parser and is cut to a byte, so
								// BusAddress is written in decimal.
								var busAddress = (byte)XmlConfigurationParser.ParseHexValue(reader.GetAttribute("Address"));
								// An absent or non-numeric RequestTimeout leaves 0 in the settings
								// string.
								uint.TryParse(reader.GetAttribute("RequestTimeout"), out uint requestTimeout);

								string mc01CommunicatorInitializeString = $"Protocol={protocol};BusAddress={busAddress};" +
																		  $"RequestTimeout={requestTimeout}";

								//Modbus communicator

								var modbusMaxWriteRead = "";
								var maxReadWriteByteLength = reader.GetAttribute("MaxReadWriteByteLength");
								// The Modbus settings string stays empty unless the attribute
								// parses as a uint, and the same string is shared by all three
								// Modbus communicators.
								if (maxReadWriteByteLength != null && uint.TryParse(maxReadWriteByteLength, out uint maxReadWriteByteLengthInternal))
								{
									modbusMaxWriteRead = $"MaxReadWriteByteLength={maxReadWriteByteLengthInternal}";
								}


								// The full layout gets four communicators in this order, including
								// ModbusRtuOverTcpCommunicator, which the info list built by
								// GetModuleLayoutInfosWithOld does not have.
								configurationResult.InternalCommunications.Add(new XmlCommunicationInfo
								{
									CommunicatorName = "MC01Communicator",
									Settings = mc01CommunicatorInitializeString
								});
								configurationResult.InternalCommunications.Add(new XmlCommunicationInfo
								{
									CommunicatorName = "ModbusRtuCommunicator",
									Settings = modbusMaxWriteRead
								});
								configurationResult.InternalCommunications.Add(new XmlCommunicationInfo
								{
									CommunicatorName = "ModbusRtuOverTcpCommunicator",
									Settings = modbusMaxWriteRead
								});
								configurationResult.InternalCommunications.Add(new XmlCommunicationInfo
								{
									CommunicatorName = "ModbusRtuCalvotroCommunicator",
									Settings = modbusMaxWriteRead
								});

								#endregion

								break;
							case "Version":
								// ReadString takes the element's text content and moves the reader
								// past it.
								configurationResult.InternalModuleInfo.Version = reader.ReadString(); break;
							case "Description":
								configurationResult.InternalModuleInfo.Description = reader.ReadString(); break;
							case "FirmWareVersions":
								XmlConfigurationParser.ParseFirmWareVersions(reader, configurationResult); break;
							case "DataTypes":
								XmlConfigurationParser.ParseDataTypes(reader, configurationResult); break;
							case "ParameterFormats":
								XmlConfigurationParser.ParseParameterFormats(reader, configurationResult); break;
							case "PropertyCategory":
								configurationResult.InternalParameterGroup.Name = reader.GetAttribute("Title");
								configurationResult.InternalParameterGroup.Tag = reader.GetAttribute("Tag");
								configurationResult.InternalParameterGroup.GuiPluginName = reader.GetAttribute("GuiNode");
								// Enum.Parse ignores case here; a missing or unknown TableView
								// throws and lands in the catch below.
								configurationResult.InternalParameterGroup.TableView = (ETableView)Enum.Parse(typeof(ETableView), reader.GetAttribute("TableView"), true);

								var splitColumnsNumber = reader.GetAttribute("SplitColumnsNumber");
								// A blank or missing attribute gives null; non-numeric text
								// throws.
								configurationResult.InternalParameterGroup.SplitColumnsNumber =
									!string.IsNullOrWhiteSpace(splitColumnsNumber) ? int.Parse(splitColumnsNumber) : (int?)null;

								var columnWidth = reader.GetAttribute("ColumnWidth");
								configurationResult.InternalParameterGroup.ColumnWidth =
									!string.IsNullOrWhiteSpace(columnWidth) ? int.Parse(columnWidth) : (int?)null;
								configurationResult.InternalParameterGroup.SplitColumnsView = (ESplitColumnsView)Enum.Parse(typeof(ESplitColumnsView), reader.GetAttribute("SplitColumnsView"), true);
								configurationResult.InternalParameterGroup.FirmWareAvailabilityChecker =
									new AvailabilityChecker(reader.GetAttribute("FirmWareVisibility"));
								XmlConfigurationParser.ParsePropertyCategory(reader, configurationResult, (XmlParameterGroup)configurationResult.ParametersGroup);
								break;
							case "SavingGroups":
								XmlConfigurationParser.ParseSavingGroups(reader, configurationResult);
								break;
							case "ReportLayout":
								XmlConfigurationParser.ParseReportLayout(reader, configurationResult);
								break;
						}
					}
				}

				// Order matters: SetParents runs first because the split needs each table's
				// InternalParentGroup. Splitting comes before the path pass so the new column
				// groups' tags enter TagsPath. Firmware lookup runs last, over the final parameter
				// set.
				SetParents(configurationResult.InternalParameterGroup);
				SplitColumnTableGuiNodeIfRequired(configurationResult.InternalParameterGroup);
				SetRefreshingForParameters(configurationResult.InternalParameterGroup);
				SetPathForAllObjectsParametersGroup(configurationResult.InternalParameterGroup, null);

				CountCharacters(configurationResult.InternalParameterGroup);

				SetFirmWareParameters(configurationResult);
			}
			catch (Exception ex)
			{
				// The error is logged and shown, and the partly filled layout is still returned.
				logger.Error(ex, "Error purse xml configuration. " + ex.Message);
				visualController.ShowMessageBox(ex.Message, MessageBoxButton.OK, MessageBoxIcon.Error, null);
			}

			// Runs after a parse failure as well, over whatever parameters were read.
			JoinSameRegisters(configurationResult);

			return configurationResult;
		}


		private string[] GetPathNamesByCurrentUiCulture()
		{
			// Any UI culture other than ru-RU prefers the en-US subfolder when it exists, e.g.
			// de-DE with en-US present lists only the en-US files; otherwise the main folder is
			// used.
			if (CultureInfo.CurrentUICulture.Name != "ru-RU")
			{
				var englishPath = Path.Combine(FullDir, "en-US");
				if (Directory.Exists(englishPath))
				{
					return Directory.GetFiles(englishPath, "*.xml", SearchOption.TopDirectoryOnly);
				}
			}

			return Directory.GetFiles(FullDir, "*.xml", SearchOption.TopDirectoryOnly);
		}

		public IEnumerable<IModuleLayoutInfo> GetModuleLayoutInfosWithOld()
		{
			// The cached list is returned as is, even if an earlier scan left it empty.
			if (xmlModuleConfigurationInfos != null)
			{
				return xmlModuleConfigurationInfos;
			}
			// The cache is assigned before scanning, so a failed folder read leaves an empty list
			// cached until FullDir is set again.
			xmlModuleConfigurationInfos = new List<XmlModuleConfigurationInfo>();
			string[] pathNames;

			try
			{
				pathNames = GetPathNamesByCurrentUiCulture();
			}
			catch (Exception exc)
			{
				logger.Error(exc);
				return xmlModuleConfigurationInfos;
			}
			

			foreach (var pathName in pathNames)
			{
				try
				{
					using (var xmlReader = XmlReader.Create(pathName))
					{
						// Files without a ModuleLayout element are skipped without a log entry.
						if (!xmlReader.ReadToFollowing("ModuleLayout"))
						{
							continue;
						}

						var name = xmlReader.GetAttribute("Model");
						var icon = xmlReader.GetAttribute("Icon");
						var equipmentName = xmlReader.GetAttribute("EquipmentName");

						string xmlVersion = null;
						string description = null;

						#region  Interfaces

						//MC-01 communicator

						var protocol = xmlReader.GetAttribute("Interface");
						var busAddress = (byte)XmlConfigurationParser.ParseHexValue(xmlReader.GetAttribute("Address"));
						uint.TryParse(xmlReader.GetAttribute("RequestTimeout"), out uint requestTimeout);

						string mc01CommunicatorInitializeString = $"Protocol={protocol};BusAddress={busAddress};" +
																  $"RequestTimeout={requestTimeout}";

						//Modbus communicator
						var modbusInitialazeString = "";
						var modbusCalvotroInitialazeString = "";

						var maxReadWriteByteLength = xmlReader.GetAttribute("MaxReadWriteByteLength");
						if (maxReadWriteByteLength != null && uint.TryParse(maxReadWriteByteLength, out uint maxReadWriteByteLengthInternal))
						{
							modbusInitialazeString = $"MaxReadWriteByteLength={maxReadWriteByteLengthInternal}";
							modbusCalvotroInitialazeString = $"MaxReadWriteByteLength={maxReadWriteByteLengthInternal}";
						}

						// Only three communicators are listed here; the full layout adds a TCP
						// one.
						var curCommunications = new List<XmlCommunicationInfo>
						{
							new XmlCommunicationInfo
							{
								CommunicatorName = "MC01Communicator",
								Settings = mc01CommunicatorInitializeString
							},
							new XmlCommunicationInfo
							{
								CommunicatorName = "ModbusRtuCommunicator",
								Settings = modbusInitialazeString
							},
							
							new XmlCommunicationInfo
							{
								CommunicatorName = "ModbusRtuCalvotroCommunicator",
								Settings = modbusCalvotroInitialazeString
							}
						};

						#endregion
						try
						{
							// ReadToFollowing is forward-only, so Version is found only after the
							// ModuleLayout start. If it is absent the reader ends at the end of
							// the file.
							if (xmlReader.ReadToFollowing("Version"))
							{
								xmlVersion = xmlReader.ReadString();
							}
						}
						catch
						{
							xmlVersion = null;
						}
						try
						{
							// The search starts where the Version read stopped, so a Description
							// placed before Version is not found and stays null.
							if (xmlReader.ReadToFollowing("Description"))
							{
								description = xmlReader.ReadString();
							}
						}
						catch
						{
							description = null;
						}
						// Each listed file gets its own signature check against the resource
						// public key.
						xmlModuleConfigurationInfos.Add(new XmlModuleConfigurationInfo(name, description, icon, pathName, xmlVersion, XmlSignChecker.CheckXmlSign(Properties.Resources.PublicKey, pathName),
							equipmentName)
						{
							InternalCommunications = curCommunications
						});
					}
				}
				catch (Exception exc)
				{
					// A file that fails to read is logged and skipped; the other files are still
					// listed.
					logger.Error(exc);
				}
			}
			return xmlModuleConfigurationInfos;
		}

		private static void SetParents(XmlParameterGroup group)
		{
			// Walks the tree depth-first, pointing each parameter at its owning group and each
			// child group at its parent.
			group.InternalParameters.ForEach(x => x.ParameterGroup = group);
			foreach (var parameterGroup in group.InternalChildGroups)
			{
				parameterGroup.InternalParentGroup = group;
				SetParents(parameterGroup);
			}
		}

		public void SetVisualController(IVisualController visualController)
		{
			this.visualController = visualController;
		}

		private static void SetRefreshingForParameters(XmlParameterGroup group)
		{
			// Only a true flag is pushed down to parameters, and a false group does not clear
			// them. Child groups are handled by their own flags.
			if (group.IsRefreshing)
				group.InternalParameters.ForEach(x => x.IsRefreshing = true);
			foreach (var parameterGroup in group.InternalChildGroups)
			{
				SetRefreshingForParameters(parameterGroup);
			}
		}

		/// <summary>
		/// Joins non-empty tags with dots, e.g. parent path "A" and tag "B" give "A.B", and a
		/// parameter tagged "p" gets "A.B.p". A group with no tag takes its parent's path.
		/// </summary>
		private static void SetPathForAllObjectsParametersGroup(XmlParameterGroup group, string path)
		{
			if (!string.IsNullOrEmpty(group.Tag) && string.IsNullOrEmpty(path))
			{
				group.TagsPath = group.Tag;
			}
			else if (string.IsNullOrEmpty(group.Tag) && !string.IsNullOrEmpty(path))
			{
				group.TagsPath = path;
			}
			else if (!string.IsNullOrEmpty(group.Tag) && !string.IsNullOrEmpty(path))
			{
				group.TagsPath = path + "." + group.Tag;
			}
			group.InternalParameters.ForEach(x => x.TagsPath = group.TagsPath + "." + x.Tag);
			group.InternalCommands.ForEach(x => x.TagsPath = group.TagsPath + "." + x.Tag);
			foreach (var parameterGroup in group.InternalChildGroups)
			{
				SetPathForAllObjectsParametersGroup(parameterGroup, group.TagsPath);
			}
		}

		private void ProcessValidationEvent(object sender, ValidationEventArgs e)
		{
			// Messages containing "Signature" are ignored. Every other message opens its own box
			// while reading goes on.
			if (e.Message.Contains("Signature")) return;

			visualController.ShowMessageBox(e.Message, MessageBoxButton.OK, MessageBoxIcon.Error, r => { });
		}

		private string GetFileNameByModuleConfigurationInfo(IModuleLayoutInfo moduleConfigurationInfo)
		{
			string curPath = null;

			// Fast path when the given object is an instance from the cache; the cast relies on
			// that.
			if (xmlModuleConfigurationInfos != null && xmlModuleConfigurationInfos.Contains(moduleConfigurationInfo))
			{
				curPath = ((XmlModuleConfigurationInfo)moduleConfigurationInfo).FileName;
			}
			else
			{
				GetModuleLayoutInfos();
				// Matches by name, description and version; the first match wins.
				var matchingInfo = xmlModuleConfigurationInfos.Find(x => x.Name == moduleConfigurationInfo.Name &&
																	   x.Description == moduleConfigurationInfo.Description &&
																	   x.Version == moduleConfigurationInfo.Version);
				if (matchingInfo != null)
				{
					curPath = matchingInfo.FileName;
				}
			}

			return curPath;
		}

		/// <summary>
		/// Нужно ли отображать таблицу в виде комбобоксов
		/// </summary>
		public static bool EnableTableAsCombobox(IParameterGroup parameterGroup) =>
			parameterGroup.SplitColumnsView == ESplitColumnsView.AsComboBox
			|| (parameterGroup.SplitColumnsView == ESplitColumnsView.Auto
				&& parameterGroup.ChildGroups.Count() > BuildTableAsNodesMaxGroupsLength);


		/// <summary>
		///     Разбивает группу gui plugin Table на подгруппы, если задан параметр SplitColumnsNumber
		/// </summary>
		private static void SplitColumnTableGuiNodeIfRequired(XmlParameterGroup parameterGroup)
		{
			// Splitting applies only to groups whose GUI plugin is "table" (any case) with
			// SplitColumnsNumber set. A matching group's own children are not searched further,
			// and any other group recurses into its children.
			if (!string.IsNullOrWhiteSpace(parameterGroup.GuiPluginName)
				&& parameterGroup.GuiPluginName.ToLower() == "table" && parameterGroup.SplitColumnsNumber != null
				&& parameterGroup.IsEnableTable())
			{
				if (parameterGroup.TableView != ETableView.NodesAsColumns)
				{
					return;
				}

				if (EnableTableAsCombobox(parameterGroup))
				{
					return;
				}
				var curChildCount = parameterGroup.InternalChildGroups.Count;
				// A split number larger than the column count throws, and the whole parse fails
				// into GetModuleLayout's catch.
				if (curChildCount < parameterGroup.SplitColumnsNumber)
				{
					throw new InvalidOperationException(
						"Ошибка разбиения столбцов таблицы на группы. Количество столбцов меньше числа разбиения (атрибут SplitColumnsNumber)");
				}

				// The new groups are inserted in order at the table's position, and the table is
				// then removed, so they take its place among its siblings.
				var curParentIndexOf = parameterGroup.InternalParentGroup.InternalChildGroups.IndexOf(parameterGroup);
				// Example with 7 columns and a split of 3: i=0 gives "T 1-3" with tag "T_1_3", i=3
				// gives "T 4-6", and i=6 clamps lastColumn to 7, giving the single "T 7" with tag
				// "T_7".
				for (var i = 0; i < curChildCount; i += (int)parameterGroup.SplitColumnsNumber)
				{
					var firstColumn = i + 1;
					var lastColumn = i + (int)parameterGroup.SplitColumnsNumber;
					if (parameterGroup.InternalChildGroups.Count < lastColumn)
					{
						lastColumn = parameterGroup.InternalChildGroups.Count;
					}

					var columnsGroup = new XmlParameterGroup();
					if (firstColumn == lastColumn)
					{
						columnsGroup.Name = $"{parameterGroup.Name} {firstColumn}";
						columnsGroup.Tag = $"{parameterGroup.Tag}_{firstColumn}";

					}
					else
					{
						columnsGroup.Name = $"{parameterGroup.Name} {firstColumn}-{lastColumn}";
						columnsGroup.Tag = $"{parameterGroup.Tag}_{firstColumn}_{lastColumn}";
					}
					columnsGroup.Description = parameterGroup.Description + " (" + columnsGroup.Name + ")";
					columnsGroup.GuiPluginName = parameterGroup.GuiPluginName;
					columnsGroup.TableView = parameterGroup.TableView;
					columnsGroup.InternalParentGroup = parameterGroup.InternalParentGroup;
					columnsGroup.DisplayMode = parameterGroup.DisplayMode;
					columnsGroup.IsRefreshing = parameterGroup.IsRefreshing;
					columnsGroup.IsPrivateWriteAccess = parameterGroup.IsPrivateWriteAccess;
					columnsGroup.FirmWareAvailabilityChecker = parameterGroup.FirmWareAvailabilityChecker;
					columnsGroup.Address = parameterGroup.Address;
					columnsGroup.Length = parameterGroup.Length;
					columnsGroup.IsPrivateVisibleOnly = parameterGroup.IsPrivateVisibleOnly;
					columnsGroup.SkipGlobalCommands = parameterGroup.SkipGlobalCommands;

					//Перекладываем общие команды для таблицы
					columnsGroup.InternalCommands = parameterGroup.InternalCommands;
					for (var j = i; j < i + parameterGroup.SplitColumnsNumber; ++j)
					{
						if (parameterGroup.InternalChildGroups.Count > j)
						{
							columnsGroup.InternalChildGroups.Add(parameterGroup.InternalChildGroups[j]);
						}
					}
					parameterGroup.InternalParentGroup.InternalChildGroups.Insert(curParentIndexOf, columnsGroup);
					curParentIndexOf++;
				}

				parameterGroup.InternalParentGroup.InternalChildGroups.Remove(parameterGroup);
			}
			else
			{
				// Iterates a copy because a child that is split removes itself from this group's
				// list.
				parameterGroup.InternalChildGroups.ToList().ForEach(SplitColumnTableGuiNodeIfRequired);
			}
		}
		/// <summary>
		/// Установка параметров прошивки в модуле
		/// </summary>
		/// <param name="configurationResult"></param>
		private static void SetFirmWareParameters(ModuleConfiguration configurationResult)
		{
			if (string.IsNullOrWhiteSpace(configurationResult.InternalFirmwareTagName)) return;

			// Tags are semicolon-separated and trimmed, e.g. "FwVer; FwBuild" gives FwVer and
			// FwBuild. Empty entries are skipped.
			var versions = configurationResult.InternalFirmwareTagName.Trim(' ').Split(';').Select(x => x.Trim(' '));
			List<string> versionParameterTags = versions.ToList();  //списко тегов параметров для которых из модуля будет считыватсья версия прошивки

			if (versionParameterTags.Any())
			{
				//находим ссылки в параметрах с тегом versionParameterTag
				var curParameters = configurationResult.ParametersGroup.GetAllParametersFromParameterGroup();
				foreach (var versionParameterTag in versionParameterTags)
				{
					if (string.IsNullOrWhiteSpace(versionParameterTag)) continue;

					// The first parameter whose tag matches under culture-aware, case-insensitive
					// comparison is taken; tags with no match are ignored.
					var curParameter = curParameters
						.FirstOrDefault(parameter =>
							string.Equals(parameter.Tag, versionParameterTag,
								StringComparison.CurrentCultureIgnoreCase));
					if (curParameter == null) continue;

					if (configurationResult.InternalFirmwareParameter == null)
						configurationResult.InternalFirmwareParameter = new List<XmlParameter>();	

					// A parameter named by two tags is added only once.
					if (!configurationResult.InternalFirmwareParameter.Contains(curParameter))
						configurationResult.InternalFirmwareParameter.Add((XmlParameter) curParameter);
				}
			}

			return;
		}

		private static void JoinSameRegisters(IModuleLayout xmlModuleConfiguration)
		{
			var parameters = xmlModuleConfiguration.ParametersGroup.GetAllParametersFromParameterGroup();
			var normalizedCopyToFindParameters = new List<IParameter>(parameters);
			foreach (var parameter in parameters)
			{
				var curRegister = parameter.Register;
				// Finds other parameters whose register is not equal to this one but has the same
				// address, content length, size and access mode. Those parameters take this
				// register and depend on this parameter.
				var sameRegisterParameters = normalizedCopyToFindParameters.FindAll(x => !x.Register.Equals(curRegister) && x.Register.Address == curRegister.Address &&
																		   x.Register.Content.Length == curRegister.Content.Length && x.Register.Size == curRegister.Size && x.Register.AccessMode == curRegister.AccessMode);
				// After its own search, a parameter leaves the search copy, so parameters
				// processed later cannot match it.
				normalizedCopyToFindParameters.Remove(parameter);
				foreach (var sameRegisterParameter in sameRegisterParameters)
				{
					((XmlParameter)sameRegisterParameter).Register = curRegister;
					((XmlParameter) sameRegisterParameter).RegisterDependencyParameter((XmlParameter)parameter);
				}
			}
		}
	}
}
