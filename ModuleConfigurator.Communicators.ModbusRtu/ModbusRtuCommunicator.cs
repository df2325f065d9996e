using ModuleConfigurator.PortControllers;

namespace ModuleConfigurator.Communicators.ModbusRtu
{
    /// <summary>
    /// Modbus RTU on a serial port; the layouts and the scanner find it by its name and set its
    /// properties from "Key=Value;..." settings.
    /// </summary>
    public class ModbusRtuCommunicator : ModbusRtuCommunicatorBase
    {
        public ModbusRtuCommunicator()
        {
            ComPortSpeed = 19200;
        }

        public override string Name
        {
            get { return "ModbusRtuCommunicator"; }
        }

        public string ComPortName { get; set; }

        public int ComPortSpeed { get; set; }

        protected override IPortController CreatePortController()
        {
            return new SerialPortController(ComPortName, ComPortSpeed, PortWriteTimeOutMs, PortReadTimeOutMs);
        }
    }
}
