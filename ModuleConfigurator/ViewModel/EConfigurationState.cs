/*
 * Names what the configurator is working with: file, module, search or new configuration.
 */
namespace ModuleConfigurator.ViewModel
{
    public enum EConfigurationState
    {
        WorkWithFile,
        WorkWithModule,
        WorkWithSearch,
        WorkWithNewConfig
    }
}
