namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// Определяет способ отображения параметров
    /// </summary>
    public enum EDisplayMode
    {
        /// <summary>
        /// Отображать все параметры(те которые помечены на включение в группу и все которые не помечены)
        /// </summary>
        All,
        /// <summary>
        /// Отображать только те параметры которые помечены на включение в группу.
        /// </summary>
        PluginOnly
    }
}
