/*
 * Holds the ModuleDebuggerViewModel passed to its constructor in a settable property and has no
 * other members.
 */
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.XmlModuleConfigurationsProvider;
using OxyPlot;

namespace ModuleConfigurator.ViewModel
{
    public class ParametersDebuggerConnectionTools
    {
        public ParametersDebuggerConnectionTools(ModuleDebuggerViewModel debuggerViewModel)
        {
            DebuggerViewModel = debuggerViewModel;
        }

        public ModuleDebuggerViewModel DebuggerViewModel { get; set; }
    }
}
