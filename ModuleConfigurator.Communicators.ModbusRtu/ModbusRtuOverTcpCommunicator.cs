using ModuleConfigurator.PortControllers;

namespace ModuleConfigurator.Communicators.ModbusRtu
{
    /// <summary>
    /// Modbus RTU frames, as on the serial line, over a TCP connection (a serial-to-TCP gateway);
    /// the user sets the host and port.
    /// </summary>
    public class ModbusRtuOverTcpCommunicator : ModbusRtuCommunicatorBase
    {
        public override string Name
        {
            get { return "ModbusRtuOverTcpCommunicator"; }
        }

        /// <summary>
        /// IP address of the host, as IPAddress.Parse reads it.
        /// </summary>
        public string IpAddress { get; set; }

        public int IpPort { get; set; }

        protected override IPortController CreatePortController()
        {
            return new TcpPortController(IpAddress, IpPort, PortWriteTimeOutMs, PortReadTimeOutMs);
        }
    }
}
