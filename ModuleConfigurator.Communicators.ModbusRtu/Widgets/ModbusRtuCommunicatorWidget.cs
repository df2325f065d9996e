using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ModuleConfigurator.Communicators.ModbusRtu.Properties;
using ModuleConfigurator.Interfaces.Plugins;
using ModuleConfigurator.PortControllers;

namespace ModuleConfigurator.Communicators.ModbusRtu.Widgets
{
    /// <summary>
    /// Plug-in of the serial communicator; its view edits the port, the speed and the module address.
    /// </summary>
    [Export(typeof(IPlugin))]
    public class ModbusRtuCommunicatorWidget : ModbusRtuCommunicatorWidgetBase<ModbusRtuCommunicator>
    {
        public override string Title
        {
            get { return Resources.ModbusRtuCommunicatorTitle; }
        }

        /// <summary>
        /// Read again each time the view asks, so a newly plugged port shows up.
        /// </summary>
        public IEnumerable<string> ComPortNames
        {
            get { return SerialPortController.GetFilteredComPort().Select(x => x.Name); }
        }

        public IEnumerable<int> SpeedSource
        {
            get { return new[] { 4800, 9600, 19200, 38400, 57600, 115200, 230400 }; }
        }
    }
}
