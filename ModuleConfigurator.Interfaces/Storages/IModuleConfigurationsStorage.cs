/*
 * Stores module layouts: Save takes a layout, Load returns one, and ImportTo takes an existing
 * layout as its target.
 */
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Interfaces.Storages
{
    /// <summary>
    /// Основной интерфейс настроек.
    /// </summary>
    public interface IModuleConfigurationsStorage
    {
        void Save(IModuleLayout configuration);

        IModuleLayout Load();

        void ImportTo(IModuleLayout configuration);
    }
}
