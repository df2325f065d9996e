/*
 * Raises SettingsChanged to tell listeners that provider settings have changed.
 */
using System;

namespace ModuleConfigurator.Interfaces
{
    public interface IConfigurationProviderSettingsViewModel
    {
        event Action SettingsChanged;
    }
}
