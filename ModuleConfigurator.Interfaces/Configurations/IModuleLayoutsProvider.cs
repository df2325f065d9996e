using System.Collections.Generic;

namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// Source of module layouts that the host uses.
    /// </summary>
    public interface IModuleLayoutsProvider
    {
        string Name { get; }

        /// <summary>
        /// Descriptors from this list feed CreateModuleLayout.
        /// </summary>
        IEnumerable<IModuleLayoutInfo> GetModuleLayoutInfos();

        /// <summary>
        /// Создание конфигурации модуля на основе информации о ней.
        /// </summary>
        /// <param name="moduleConfigurationInfo">Информация конфигурации модуля.</param>
        /// <returns>Конфигурация модуля.</returns>
        IModuleLayout CreateModuleLayout(IModuleLayoutInfo moduleConfigurationInfo);

        /// <summary>
        /// Создает конфигурацию по заданному Id.
        /// </summary>
        /// <param name="path">Путь к конфигурации модуля.</param>
        /// <returns>Конфигурация модуля.</returns>
        IModuleLayout GetModuleLayout(string path);
    }
}
