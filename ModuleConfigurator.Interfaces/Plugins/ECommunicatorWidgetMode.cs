/*
 * Display modes for a communicator widget: normal or debug.
 */
namespace ModuleConfigurator.Interfaces.Plugins
{
    public enum ECommunicatorWidgetMode
    {
        Normal,
        Debug
    }
}
