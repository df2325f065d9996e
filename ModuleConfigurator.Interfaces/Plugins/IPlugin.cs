namespace ModuleConfigurator.Interfaces.Plugins
{
    /// <summary>
    /// Описывает методы публичного доступа плагина.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Возвращает имя плагина. Это необходимо для "привязки" плагина к группе параметров.
        /// </summary>
        string Name { get; }
    }
}
