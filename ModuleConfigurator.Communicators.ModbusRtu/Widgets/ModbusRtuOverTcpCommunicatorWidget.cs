using System.ComponentModel.Composition;
using ModuleConfigurator.Communicators.ModbusRtu.Properties;
using ModuleConfigurator.Interfaces.Plugins;

namespace ModuleConfigurator.Communicators.ModbusRtu.Widgets
{
    /// <summary>
    /// Plug-in of the TCP communicator; its view edits the IP address, the port and the module
    /// address.
    /// </summary>
    [Export(typeof(IPlugin))]
    public class ModbusRtuOverTcpCommunicatorWidget : ModbusRtuCommunicatorWidgetBase<ModbusRtuOverTcpCommunicator>
    {
        public override string Title
        {
            get { return Resources.ModbusRtuOverTcpCommunicatorTitle; }
        }
    }
}
