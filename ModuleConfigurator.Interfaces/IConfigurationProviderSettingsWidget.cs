/*
 * Groups a layout provider with its settings view model and its WPF resources. SetVisualController
 * supplies the visual controller it uses.
 */
using System.Windows;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Interfaces
{
    public interface IConfigurationProviderSettingsWidget
    {
        ResourceDictionary ResourceDictionary { get; }
        IModuleLayoutsProvider ConfigurationProvider { get; }
        IConfigurationProviderSettingsViewModel ConfigurationProviderSettingsViewModel { get; }

        void SetVisualController(IVisualController visualController);
    }
}
