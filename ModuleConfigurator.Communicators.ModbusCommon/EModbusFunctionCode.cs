/*
 * Lists the Modbus function codes used by the requests; each Failed entry is its read code with
 * the high bit 0x80 set, as in exception replies.
 */
namespace ModuleConfigurator.Communicators.ModbusCommon
{
	public enum EModbusFunctionCode : byte
	{
		ReadCoils = 1,
		ReadDiscreteInputs = 2,
		ReadHoldingRegisters = 3,
		ReadInputRegisters = 4,
		WriteSingleRegisters = 6,
		TestConnection = 8,
		WriteMultipleRegisters = 16,
		ReportSlaveId = 17,
		FailedReadCoils = 0x81,
		FailedReadDiscreteInputs = 0x82,
		FailedReadHoldingRegisters = 0x83,
		FailedReadInputRegisters = 0x84,
	}
}
