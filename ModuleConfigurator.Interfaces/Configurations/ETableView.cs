namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// Определяет способ отображения таблицы.
    /// </summary>
    public enum ETableView
    {
        /// <summary>
        /// Автоматически определять способ отображения. По количеству вложенных групп и параметров.
        /// </summary>
        Auto,
        /// <summary>
        /// Отображать параметры как столбцы, узлы - как строки и группы - как новые таблицы.
        /// </summary>
        ParamatersAsColumns,
        /// <summary>
        /// Отображать узлы как столбцы, параметры - как строки и группы - как новые таблицы.
        /// </summary>
        NodesAsColumns
    }
}
