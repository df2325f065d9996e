/*
 * Entry point that builds the XML configuration provider and its settings UI. The provider starts
 * at a "Configs" folder next to this assembly. It and the settings view model share one provider
 * instance, so a folder chosen in the settings view changes the provider exposed as
 * ConfigurationProvider. Each read of ResourceDictionary builds a new view instance.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider.Widget
{
    /// <summary>
    /// Класс - виждет для установки настроек провайдера XML конфигураций
    /// </summary>
    public class XmlConfigurationsProviderWidget : IConfigurationProviderSettingsWidget
    {
        private readonly XmlConfigurationsProvider provider;
        private readonly XmlConfigurationsProviderSettingsViewModel settingsViewModel;


        /// <inheritdoc />
        public XmlConfigurationsProviderWidget()
        {
            // CodeBase is a file URI, so it is turned into a local path. UriBuilder.Path keeps the
            // URI escaping, and UnescapeDataString turns, for example, "%20" back into a space
            // before the folder is taken.
            var codeBase = Assembly.GetExecutingAssembly().CodeBase;
            var uri = new UriBuilder(codeBase);
            var path = Uri.UnescapeDataString(uri.Path);
            var dir = Path.GetDirectoryName(path) + "\\Configs";

            #region Создание объектов настроек
            provider = new XmlConfigurationsProvider(dir);
            // The view model wraps the same provider object rather than a copy. Setting FullDir
            // through the UI therefore retargets this provider directly.
            settingsViewModel = new XmlConfigurationsProviderSettingsViewModel(provider);
            #endregion
        }

        /// <inheritdoc />
        public ResourceDictionary ResourceDictionary =>
            new XmlConfigurationsProviderSettingsView();

        /// <inheritdoc />
        public IModuleLayoutsProvider ConfigurationProvider => provider;

        /// <inheritdoc />
        public IConfigurationProviderSettingsViewModel ConfigurationProviderSettingsViewModel => settingsViewModel;

        /// <inheritdoc />
        public void SetVisualController(IVisualController visualController) =>
            provider.SetVisualController(visualController);
    }
}
