using System;
using System.Collections.Generic;
using System.Linq;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider.Entities
{
    /// <summary>
    /// Конфигурация модуля
    /// </summary>
    public class ModuleConfiguration : IModuleLayout
    {
        /// <summary>
        /// Имя тега отвечающего за блокировку/разблокидровку аварийной логики
        /// </summary>
        internal readonly string InternalAlarmLogicTagName = "LOGICOFFUSER";

        /// <summary>
        /// Interfaces used to talk to the module; a filtered copy shares this list with its source.
        /// </summary>
        internal List<ICommunicationInfo> InternalCommunications = new List<ICommunicationInfo>();

        /// <summary>
        /// Словарь: ключ - тег, значение - описание типа параметров.
        /// </summary>
        internal SortedDictionary<string, IDataType> InternalDataTypesDict = new SortedDictionary<string, IDataType>();

        /// <summary>
        /// Parameter read for the alarm logic lock state; it may be null, and IsLockedAlarmLogic
        /// then returns null.
        /// </summary>
        internal XmlParameter InternalAlarmLogicParameter;

        internal List<XmlParameter> InternalFirmwareParameter;

        internal List<XmlFirmwareVersion> InternalFirmwareVersions = new List<XmlFirmwareVersion>();

        internal string InternalFirmwareTagName;

        internal SortedDictionary<string, IFormatMeasure> InternalFormatMeasuresDict = new SortedDictionary<string, IFormatMeasure>();

        internal XmlParameter InternalModuleNumberParameter;

        /// <summary>
        /// Список команд модуля ControlSystemOne.
        /// </summary>
        internal SortedDictionary<string, IModuleCommand> InternalModuleCommandsDict = new SortedDictionary<string, IModuleCommand>();

        internal string InternalModuleNumberTagName;

        /// <summary>
        /// Информация о модуле.
        /// </summary>
        internal XmlModuleConfigurationInfo InternalModuleInfo = new XmlModuleConfigurationInfo();

        internal XmlParameterGroup InternalParameterGroup = new XmlParameterGroup();

        /// <summary>
        /// Рекомендуемый период обновления параметров в устройстве.
        /// </summary>
        internal int InternalRefreshPeriod = 1000;

        internal List<XmlParameterGroup> InternalReportGroups = new List<XmlParameterGroup>();

        internal List<XmlSavingGroupInfo> InternalSavingGroups = new List<XmlSavingGroupInfo>();

        /// <summary>
        /// Последний номер строки в таблице.
        /// </summary>
        internal int NTableLastId { get; set; }

        /// <summary>
        /// Список интерфейсов связи с модулем.
        /// </summary>
        public IEnumerable<ICommunicationInfo> Communications => InternalCommunications;

        /// <summary>
        /// Таблица соответствий версий ПО модуля и внутренних версий ПО модуля в TwinCAT.
        /// </summary>
        /// <remarks>
        /// Смотри страницу 271 документации ControlSystemOne.docx.
        /// </remarks>
        public IEnumerable<IVersion> FirmwareVersions => InternalFirmwareVersions;

        /// <summary>
        /// Группа скрытых параметров, используемых программой конфигурирования. То есть правило сборки считываемых параметров, на основе маски конфигурации.
        /// </summary>
        /// <remarks>
        /// Смотри страницу 264 документации ControlSystemOne.docx.
        /// </remarks>
        public IParameterGroup ParametersGroup => InternalParameterGroup;

        /// <summary>
        /// Правило формирования строк отчёта.
        /// </summary>
        public IEnumerable<IParameterGroup> ReportGroups => InternalReportGroups;

        /// <summary>
        /// Группы сохранений.
        /// </summary>
        /// <remarks>
        /// Смотри страницу 259 документации ControlSystemOne.docx.
        /// </remarks>
        public IEnumerable<ISavingGroupInfo> SavingGroups => InternalSavingGroups;

        /// <summary>
        /// Список команд модуля ControlSystemOne.
        /// </summary>
        public IEnumerable<IModuleCommand> ModuleCommands => InternalModuleCommandsDict.Values;

        /// <summary>
        /// Информация о модуле.
        /// </summary>
        public IModuleLayoutInfo ModuleInfo => InternalModuleInfo;

        /// <summary>
        /// Номер модуля для чтения в устройстве.
        /// </summary>
        public IParameter ModuleNumberParameter => InternalModuleNumberParameter;

        /// <summary>
        /// Состояние аварийной логики.
        /// </summary>
        public IParameter AlarmLogicParameter => InternalAlarmLogicParameter;

        /// <summary>
        /// Параметры прошивки.
        /// </summary>
        public IEnumerable<IParameter> FirmwareParameters => InternalFirmwareParameter;

        /// <summary>
        /// Рекомендуемый период обновления параметров в устройстве.
        /// </summary>
        public int RefreshPeriod => InternalRefreshPeriod;

        /// <summary>
        /// Период теста связи с устройством, мсек.
        /// </summary>
        public int TestConnectionPeriod { get; set; } = 2000;

        /// <summary>
        /// Filter by firmware version.
        /// </summary>
        /// <param name="version">Версия прошивки</param>
        /// <returns>Модуль конфигурации</returns>
        public IModuleLayout FilterByFirmwareVersion(IVersion version)
        {
            // Builds a new layout that holds only the parts available in the given firmware
            // version. Dictionaries, the firmware version list, communications, firmware
            // parameters and saving groups are shared by reference with this instance, not copied.
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            var ret = new ModuleConfiguration
            {
                InternalDataTypesDict = InternalDataTypesDict,
                InternalFormatMeasuresDict = InternalFormatMeasuresDict,
                InternalRefreshPeriod = InternalRefreshPeriod,
                TestConnectionPeriod = TestConnectionPeriod,
                InternalModuleInfo = InternalModuleInfo
            };

            // This repeats the assignment made in the initializer above and does not change the
            // result.
            ret.InternalFormatMeasuresDict = InternalFormatMeasuresDict;
            ret.InternalFirmwareVersions = InternalFirmwareVersions;
            ret.InternalCommunications = InternalCommunications;
            ret.InternalFirmwareParameter = InternalFirmwareParameter;
            // Filtered parameters and commands are the same objects as in the source; FilterByVersion
            // narrows what their data types show and keeps all their values, so filtering again by
            // another version restores them.
            ret.InternalAlarmLogicParameter = FilterParameter(version, InternalAlarmLogicParameter);
            ret.InternalModuleNumberParameter = FilterParameter(version, InternalModuleNumberParameter);
            // When the root group has no availability checker or is not available in this version,
            // ParametersGroup becomes an empty group, so no command or report group is kept below.
            if (!FilterByVersionParametersGroup(version, InternalParameterGroup, ret.InternalParameterGroup))
            {
                ret.InternalParameterGroup = new XmlParameterGroup();
            }

            // A command is kept only if it is available in the version and its tag path is found
            // in the already filtered parameter group, so the parameter group must be filtered
            // before this step.
            foreach (var xmlModuleCommand in
                (from command in InternalModuleCommandsDict.Values
                 let filterCommand = FilterCommand(version, (XmlModuleCommand)command)
                 where filterCommand != null
                 where ret.ParametersGroup.ParameterGroupIsContainsObjectWithTag(filterCommand.TagsPath)
                 select filterCommand))
            {
                // Add throws on a duplicate tag, but commands come from a dictionary keyed by tag,
                // so keys stay unique unless a command's Tag differs from its key.
                ret.InternalModuleCommandsDict.Add(xmlModuleCommand.Tag, xmlModuleCommand);
            }

            // A report group is kept only if its tag path exists in the filtered parameter group
            // and the group itself passes the version filter; character counts are then recomputed
            // on the filtered copy.
            foreach (var destGroup in (from sourceReportGroup in InternalReportGroups
                                       let destGroup = new XmlParameterGroup()
                                       where ret.ParametersGroup.ParameterGroupIsContainsObjectWithTag(sourceReportGroup.TagsPath)
                                       where FilterByVersionParametersGroup(version, sourceReportGroup, destGroup)
                                       select destGroup))
            {
                XmlConfigurationsProvider.CountCharacters(destGroup);
                ret.InternalReportGroups.Add(destGroup);
            }

            ret.InternalSavingGroups = InternalSavingGroups;
            return ret;
        }

        /// <summary>
        /// Получить состояние замка аварийной логики (true - залочен, false - разлочен, null - неопределен)
        /// </summary>
        public bool? IsLockedAlarmLogic
        {
            get
            {
                // Null when there is no alarm logic parameter or no value has been read from the
                // module yet.
                if (AlarmLogicParameter?.ModuleValue == null)
                {
                    return null;
                }
            
                // Compared as text, so only the exact values "1" and "0" map to locked and
                // unlocked; any other value, such as "2", gives null.
                switch (AlarmLogicParameter.ModuleValue.ToString())
                {
                    case "1":
                        return true;
                    case "0":
                        return false;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Data types dictionary.
        /// key - tag 
        /// </summary>
        public IDictionary<string, IDataType> DataTypes => InternalDataTypesDict;

        /// <summary>
        /// "Measures" table.
        /// key - tag 
        /// </summary>
        public IDictionary<string, IFormatMeasure> FormatMeasures => InternalFormatMeasuresDict;

        /// <summary>
        /// Returns null when the command is unavailable in the version; otherwise it narrows the
        /// command's data type in place and returns the same instance.
        /// </summary>
        private static XmlModuleCommand FilterCommand(IVersion version, XmlModuleCommand command)
        {
            // Unlike FilterParameter, a null command is not handled here and would throw.
            if (!command.FirmWareAvailabilityChecker.Check(version.Version))
            {
                return null;
            }

            command.DataType.FilterByVersion(version);
            return command;
        }

        private static XmlParameter FilterParameter(IVersion version, XmlParameter parameter)
        {
            if ((parameter == null) || !parameter.FirmWareAvailabilityChecker.Check(version.Version))
            {
                return null;
            }

            parameter.DataType.FilterByVersion(version);
            return parameter;
        }

        /// <summary>
        /// Copies the group's settings into destinationGroup and fills it with the parameters,
        /// commands and child groups available in the version. Returns false, leaving the
        /// destination partly unfilled, when the source group has no checker or is unavailable.
        /// </summary>
        private static bool FilterByVersionParametersGroup(
            IVersion version, 
            XmlParameterGroup sourceGroup, 
            XmlParameterGroup destinationGroup)
        {
            // A group without an availability checker is treated as unavailable, not as available
            // in every version.
            if (sourceGroup.FirmWareAvailabilityChecker == null)
            {
                return false;
            }

            if (!sourceGroup.FirmWareAvailabilityChecker.Check(version.Version))
            {
                return false;
            }

            destinationGroup.Address = sourceGroup.Address;
            destinationGroup.Description = sourceGroup.Description;
            destinationGroup.DisplayMode = sourceGroup.DisplayMode;
            destinationGroup.FirmWareAvailabilityChecker = sourceGroup.FirmWareAvailabilityChecker;
            destinationGroup.Tag = sourceGroup.Tag;
            // The parent reference still points at the source tree, not at the filtered copy.
            destinationGroup.InternalParentGroup = sourceGroup.InternalParentGroup;
            destinationGroup.Name = sourceGroup.Name;
            destinationGroup.Length = sourceGroup.Length;
            destinationGroup.IsRefreshing = sourceGroup.IsRefreshing;
            destinationGroup.IsPrivateWriteAccess = sourceGroup.IsPrivateWriteAccess;
            destinationGroup.IsPrivateVisibleOnly = sourceGroup.IsPrivateVisibleOnly;
            destinationGroup.GuiPluginName = sourceGroup.GuiPluginName;
            destinationGroup.TableView = sourceGroup.TableView;
            destinationGroup.SplitColumnsNumber = sourceGroup.SplitColumnsNumber;
            destinationGroup.ColumnWidth = sourceGroup.ColumnWidth;
            destinationGroup.SplitColumnsView = sourceGroup.SplitColumnsView;
            destinationGroup.TagsPath = sourceGroup.TagsPath;
            destinationGroup.RowNumber = sourceGroup.RowNumber;
            destinationGroup.TableId = sourceGroup.TableId;
            destinationGroup.LevelNumber = sourceGroup.LevelNumber;
            destinationGroup.SkipGlobalCommands = sourceGroup.SkipGlobalCommands;

            foreach (var xmlParameter in from sourceParameter in sourceGroup.InternalParameters
                                         let filteredParam = FilterParameter(version, sourceParameter)
                                         where filteredParam != null
                                         select filteredParam)
            {
                destinationGroup.InternalParameters.Add(xmlParameter);
            }

            foreach (var xmlModuleCommand in from sourceCommand in sourceGroup.InternalCommands
                                             let filteredCommand = FilterCommand(version, sourceCommand)
                                             where filteredCommand != null
                                             select filteredCommand)
            {
                destinationGroup.InternalCommands.Add(xmlModuleCommand);
            }

            // Recurses into child groups; a child that fails the filter is dropped together with
            // all of its descendants.
            foreach (var destGroup in from sourceChildGroup in sourceGroup.InternalChildGroups
                                      let destGroup = new XmlParameterGroup()
                                      where FilterByVersionParametersGroup(version, sourceChildGroup, destGroup)
                                      select destGroup)
            {
                destinationGroup.InternalChildGroups.Add(destGroup);
            }

            return true;
        }
    }
}
