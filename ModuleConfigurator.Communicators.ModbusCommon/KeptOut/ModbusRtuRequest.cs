/*
 * Wraps one outgoing Modbus RTU frame together with its expected success and error reply sizes for
 * the port controller, and tells an exception reply from a normal one by the top bit of its
 * function code.
 */
using ModuleConfigurator.Communicators.CommunicatorBase;
using ModuleConfigurator.PortControllers;

namespace ModuleConfigurator.Communicators.ModbusCommon
{
    public class ModbusRtuRequest : PortControllerRequestBase, ICommunicatorRequest
    {
        public ModbusRtuRequest(byte[] data, int successResponseSize, int errorResponseSize,
            bool isTestRequest = false) : base(data, successResponseSize, errorResponseSize)
        {
            IsTestRequest = isTestRequest;
        }

        public bool IsTestRequest { get; }

        public override bool IsResponseError(byte[] response)
        {
            // A reply shorter than two bytes has no function code yet, so it is not treated as an
            // error.
            if (response.Length < 2)
                return false;
            return ((response[1] >> 7) & 1) == 1;
        }

        byte[] ICommunicatorRequest.Data => Data;
    }
}
