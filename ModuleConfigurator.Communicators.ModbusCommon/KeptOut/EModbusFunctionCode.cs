/*
 * Lists the function code bytes that go in the second byte of each Modbus RTU frame built or
 * checked by this module.
 */
namespace ModuleConfigurator.Communicators.ModbusCommon
{
    public enum EModbusFunctionCode : byte
    {
        ReadCoils = 0x01,
        /// <summary>
        /// Each Failed member is its read code with the top bit set, which is how a device marks an
        /// exception reply.
        /// </summary>
        FailedReadCoils = ReadCoils + 0x80,
        ReadDiscreteInputs = 0x02,
        FailedReadDiscreteInputs = ReadDiscreteInputs + 0x80,
        ReadHoldingRegisters = 0x03,
        FailedReadHoldingRegisters = ReadHoldingRegisters + 0x80,
        ReadInputRegisters = 0x04,
        FailedReadInputRegisters = ReadInputRegisters + 0x80,

        WriteSingleRegisters = 0x06,
        WriteMultipleRegisters = 0x10,
        TestConnection = 0x08,
        ReportSlaveId = 0x11
    }
}
