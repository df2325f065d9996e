/*
 * Settings view model that gives the view read and write access to the XML provider's
 * configuration folder. It keeps no copy of the path: reads go straight to the provider, and each
 * write updates the provider and then notifies both bound controls and SettingsChanged
 * subscribers.
 */
using System;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider.Widget
{
    /// <summary>
    /// Вьюмодель для настроек провайдера конфигураций Xml
    /// </summary>
    public class XmlConfigurationsProviderSettingsViewModel : ViewModelBase, IConfigurationProviderSettingsViewModel
    {
        private readonly XmlConfigurationsProvider xmlConfigurationsProvider;

        public XmlConfigurationsProviderSettingsViewModel(XmlConfigurationsProvider xmlConfigurationsProvider)
        {
            // A null provider is rejected here, so FullDir never has to check for one.
            this.xmlConfigurationsProvider = xmlConfigurationsProvider ?? throw new ArgumentNullException("xmlConfigurationsProvider");
        }

        #region Set\Get
        public string FullDir
        {
            get => xmlConfigurationsProvider.FullDir;
            set
            {
                // The provider is updated before either notification, so handlers that read
                // FullDir see the new path. Both notifications fire even when the value is
                // unchanged.
                xmlConfigurationsProvider.FullDir = value;
                RaisePropertyChanged(nameof(FullDir));
                SettingsChanged?.Invoke();
            }
        }

        /// <inheritdoc />
        public event Action SettingsChanged;
        #endregion
    }
}
