using System.Collections.Generic;

namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// Группировка параметров.
    /// </summary>
    /// <remarks>
    /// Внимание: если свойство Address или Length присутствует больше чем в одном 
    /// IModuleParameterGroup, то возможно некорректное поведение отображения параметров 
    /// в результате чтения/записи. Не рекомендуется использовать!
    /// </remarks>
    public interface IParameterGroup
    {
        /// <summary>
        /// Name shown for the group.
        /// </summary>
        string Name { get; }

        string Tag { get; }

        /// <summary>
        /// Matched against IPlugin.Name to bind a plugin to this group.
        /// </summary>
        string GuiPluginName { get; }

        ETableView TableView { get; }

        /// <summary>
        /// Null means no split is given.
        /// </summary>
        int? SplitColumnsNumber { get; }

        ESplitColumnsView SplitColumnsView { get; }

        /// <summary>
        /// Null means no width is given.
        /// </summary>
        int? ColumnWidth { get; }

        /// <summary>
        /// Параметры, относящиеся к данной группе.
        /// </summary>
        IEnumerable<IParameter> Parameters { get; }

        /// <summary>
        /// Родительская группа.
        /// </summary>
        IParameterGroup ParentGroup { get; }

        /// <summary>
        /// Вложенные группы.
        /// </summary>
        IEnumerable<IParameterGroup> ChildGroups { get; }

        /// <summary>
        /// Команды, относящиеся к данной группе.
        /// </summary>
        IEnumerable<IModuleCommand> Commands { get; }

        /// <summary>
        /// Together with the plugin binding, decides which parameters are shown.
        /// </summary>
        EDisplayMode DisplayMode { get; }

        /// <summary>
        /// Decides whether the group applies to the module's firmware version.
        /// </summary>
        IAvailabilityChecker FirmWareAvailabilityChecker { get; }

        /// <summary>
        /// Показывает, что параметры данной группы записываются в модуль групповой записью принудительно.
        /// </summary>
        bool IsPrivateWriteAccess { get; }

        /// <summary>
        /// Command-like privacy flag that limits the group's visibility.
        /// </summary>
        bool IsPrivateVisibleOnly { get; }

        /// <summary>
        /// Необходимо ли в полном объеме обновлять данные всех параметров входящих в данную группу.
        /// </summary>
        /// <remarks>Внимание: Не актуально при установленном CustomizeRefresh!</remarks>
        bool IsRefreshing { get; }

        /// <summary>
        /// Смещение в 16-ричном виде. Не обязательное к указанию свойство.
        /// </summary>
        int? Address { get; }

        /// <summary>
        /// Индикатор используемого Hex формата Address. Если данное свойство установленно, то Address будет выводится в 16-ричном виде, иначе в десятичном
        /// </summary>
        /// <remarks>Не обязательное к указанию свойство.</remarks>
        bool AddressUseHex { get; set; }

        /// <summary>
        /// Длина. Не обязательное к указанию свойство.
        /// </summary>
        int? Length { get; }
        /// <summary>
        /// When set, global commands do not touch this group.
        /// </summary>
        bool SkipGlobalCommands { get; }
        /// <summary>
        /// Path of tags that identifies the group within the hierarchy.
        /// </summary>
        string TagsPath { get; }
    }
}
