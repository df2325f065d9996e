/*
 * Exposes the host's visual controller, module layout, communicator and default node editor.
 */
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Interfaces.Plugins
{
    public interface IHostSupervisor
    {
        IVisualController VisualController { get; }

        IModuleLayout ModuleConfiguration { get; }

        ICommunicator Communicator { get; }

        IDefaultNodeEditor DefaultNodeEditor { get; }
    }
}
