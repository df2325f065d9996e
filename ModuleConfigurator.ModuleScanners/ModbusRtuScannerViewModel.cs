/*
 * Fits the shared Modbus scanner to RTU. It supplies the communicator and display names and the
 * test-connection request for each bus address, and it reads an identifier byte and a 16-bit
 * firmware version from fixed offsets in the reply.
 */
using ModuleConfigurator.Communicators.ModbusCommon;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.PortControllers;

namespace ModuleConfigurator.ModuleScanners
{
    public class ModbusRtuScannerViewModel : ModbusScannerBase
	{
		public ModbusRtuScannerViewModel(IModuleLayoutsProvider configurationsProvider, CheckStopDelegate check)
			: base(configurationsProvider, check)
		{
		}

		protected override string CommunicatorName
		{
			get { return "ModbusRtuCommunicator"; }
		}

		public override string Name
		{
			get { return "Modbus RTU"; }
		}

		/// <summary>
		///   Получить запрос на получение идентификационных данных
		/// </summary>
		protected override PortControllerRequestBase GetIdentityInfoRequest(byte busAddress)
		{
			return ModbusRtuRequests.GetTestConnectionRequest(busAddress);
		}

		/// <summary>
		///   Получить идентификатор модуля из полученных данных
		/// </summary>
		protected override string ExtractIdentifier(byte[] response)
		{
			if (response.Length < 4)
				throw new System.IndexOutOfRangeException();

			// The identifier is the decimal text of byte 3. For example, a value of 12 gives "12".
			return response[3].ToString();
		}

		/// <summary>
		///   Получить версию прошивки
		/// </summary>
		protected override string ExtractFirmwareVersion(byte[] response)
		{
			if (response.Length < 7)
				throw new System.IndexOutOfRangeException();

			// BitConverter uses the machine's byte order. On little-endian hardware, byte 5 = 0x02
			// and byte 6 = 0x01 give 0x0102, which is returned as "258".
			return System.BitConverter.ToUInt16(new[] {response[5], response[6]}, 0).ToString();
		}
	}
}
