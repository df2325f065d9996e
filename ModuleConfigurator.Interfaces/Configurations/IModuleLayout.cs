using System.Collections.Generic;

namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// Описывает структуру модуля.
    /// </summary>
    public interface IModuleLayout
    {
        /// <summary>
        /// Descriptor this layout was created from.
        /// </summary>
        IModuleLayoutInfo ModuleInfo { get; }

        /// <summary>
        /// Protocols the module supports.
        /// </summary>
        IEnumerable<ICommunicationInfo> Communications { get; }

        /// <summary>
        /// Версии ПО модуля для которых существует настройка модуля.
        /// </summary>
        IEnumerable<IVersion> FirmwareVersions { get; }

        /// <summary>
        /// Все команды, используемые в данной конфигурации модуля.
        /// </summary>
        IEnumerable<IModuleCommand> ModuleCommands { get; }

        /// <summary>
        /// Корневая группа конфигурации параметров устройства.
        /// </summary>
        IParameterGroup ParametersGroup { get; }

        /// <summary>
        /// Ссылка на параметр, в котором записан номер устройства.
        /// </summary>
        IParameter ModuleNumberParameter { get; }

        /// <summary>
        /// Ссылка на параметр, значение которого, после прочтения, определяет значение
        /// IsLockedAlarmLogic.
        /// </summary>
        IParameter AlarmLogicParameter { get; }

        /// <summary>
        /// Null until AlarmLogicParameter has been read.
        /// </summary>
        bool? IsLockedAlarmLogic { get; }

        /// <summary>
        /// Параметры, обязательные для указания в групповых и индивидуальных командах записи.
        /// </summary>
        IEnumerable<IParameter> FirmwareParameters { get; }

        /// <summary>
        /// Группы параметров, которые должны никогда не попадать в выборку для чтения или записи
        /// теми командами, которые определены в файле описывающем протокол коммуникации
        /// </summary>
        IEnumerable<IParameterGroup> ReportGroups { get; }

        /// <summary>
        /// Named groups of parameter tag paths to save.
        /// </summary>
        IEnumerable<ISavingGroupInfo> SavingGroups { get; }

        /// <summary>
        /// Период обновления динамических параметров.
        /// </summary>
        /// <remarks>мсек.</remarks>
        int RefreshPeriod { get; }

        /// <summary>
        /// Период теста связи с устройством.
        /// </summary>
        /// <remarks>мсек.</remarks>
        int TestConnectionPeriod { get; set; }

        /// <summary>
        /// Набор типов данных.
        /// </summary>
        /// <remarks>
        /// Каждый тип данных содержит:
        /// <list type="bullet">
        /// <item><description>Ключ (string) - любой неповторяющийся идентификатор.</description></item>
        /// <item><description>Значение (DataTypeInformation) - класс содержащий параметры данного типа.</description></item>
        /// </list>
        /// </remarks>
        IDictionary<string, IDataType> DataTypes { get; }

        /// <summary>
        /// Список возможных типов форматтирвания значений
        /// </summary>
        IDictionary<string, IFormatMeasure> FormatMeasures { get; }

        /// <summary>
        /// Выставляет фильтр по версии прошивки. Недопустимые данные отбрасываются.
        /// </summary>
        /// <param name="version">Версия прошивки устройства.</param>
        /// <returns>Конфигурация с актуальными данными для выбранной версии.</returns>
        IModuleLayout FilterByFirmwareVersion(IVersion version);
    }
}
