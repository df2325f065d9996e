/*
 * Describes one Modbus RTU frame and the reply lengths expected for success and for error. It
 * tells an exception reply by the high bit of the function byte, and can mark a frame as a
 * connection test.
 */
using System.IO.Ports;
using ModuleConfigurator.PortControllers;
using ModuleConfigurator.Communicators.CommunicatorBase;

namespace ModuleConfigurator.Communicators.ModbusCommon
{
	public class ModbusRtuRequest : PortControllerRequestBase, ICommunicatorRequest
	{
		public ModbusRtuRequest(byte[] data, int successResponseSize, int errorResponseSize, bool isTestRequest = false)
			: base(data, successResponseSize, errorResponseSize) { IsTestRequest = isTestRequest; }

		public bool IsTestRequest { get; private set; }

		public override bool IsResponseError(byte[] response)
		{
			// Replies shorter than two bytes are not treated as errors.
			if (response.Length < 2)
				return false;
			// Bit 7 of the echoed function byte marks an exception; for example, 0x83 answers a
			// failed ReadHoldingRegisters call.
			return ((response[1] >> 7) & 1) == 1;
		}

		/// <summary>
		/// The explicit interface member passes on the same Data the port base holds.
		/// </summary>
		byte[] ICommunicatorRequest.Data { get { return Data; } }
	}
}
