/*
 * Builds complete Modbus RTU frames as ModbusRtuRequest objects, with the expected success and
 * error reply sizes. The public factories turn the caller's address into a register number, choose
 * the function code and reply size, and delegate byte layout to the private builders. Each builder
 * writes address, length and data fields high byte first and puts a CRC16 over the preceding bytes
 * in the last two bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ModuleConfigurator.Communicators.CommunicatorBase;

namespace ModuleConfigurator.Communicators.ModbusCommon
{
	public static class ModbusRtuRequests
	{
		#region Public Methods

		public static ModbusRtuRequest GetWriteRequest(byte moduleAddress, int registerAddress, byte[] writeData, bool isCommandRequest)
		{
			// Integer division by AddressMultiplicator gives the register number written into the
			// frame.
			registerAddress /= CommunicatorBase.CommunicatorBase.AddressMultiplicator;
			if (writeData == null || writeData.Length == 0)
				return null;
			// Function 6 replies echo an 8-byte frame. Function 16 replies are also 8 bytes. An
			// exception reply is 5 bytes.
			return isCommandRequest ?
				new ModbusRtuRequest(GetSingleWriteCommandBytes(moduleAddress, registerAddress, writeData), 8, 5)
				: new ModbusRtuRequest(GetMultipleWriteCommandBytes(moduleAddress, registerAddress, writeData), 8, 5);
		}
		public static ModbusRtuRequest GetReadRequest(byte moduleAddress, int registerAddress, int length)
		{
			registerAddress /= CommunicatorBase.CommunicatorBase.AddressMultiplicator;
			int responseSize;
			// The length is in bytes, and the reply holds address, function, byte count, the data
			// rounded up to whole registers, and the CRC. For example, length 1 gives 7 bytes, and
			// length 3 gives 5 + 4 = 9.
			if (length == 1)
				responseSize = 7;
			else
				responseSize = (length % 2 > 0) ? 5 + length + 1 : 5 + length;
			return new ModbusRtuRequest(GetReadCommandBytes(moduleAddress, registerAddress, length), responseSize, 5);
		}

		public static ModbusRtuRequest GetIdentityInfoRequest(byte moduleAddress)
		{
			var command = new byte[] { moduleAddress, (byte)EModbusFunctionCode.ReportSlaveId, 0, 0 };
			// The frame is only address and function code, so the CRC covers the first two bytes.
			var crc = Crc16.Calculate(command, 2);
			command[2] = crc.High;
			command[3] = crc.Low;
			return new ModbusRtuRequest(command, 13, 5);
		}

		public static ModbusRtuRequest GetTestConnectionRequest(byte moduleAddress)
		{
			// Function 8 is sent with four zero bytes, a subfunction and data field the device
			// should echo back, which is why success is 8 bytes.
			var command = new byte[] { moduleAddress, (byte)EModbusFunctionCode.TestConnection, 0, 0, 0, 0, 0, 0 };
			var crc = Crc16.Calculate(command, 6);
			command[6] = crc.High;
			command[7] = crc.Low;
			return new ModbusRtuRequest(command, 8, 5, true);
		}
		#endregion

		#region Private Methods

		static byte[] GetMultipleWriteCommandBytes(byte moduleAddress, int startingRegisterAddress, byte[] writeRegisters)
		{
			// Odd-length data is padded with a zero byte. Array.Resize makes a new array, so the
			// caller's array is unchanged.
			if (writeRegisters.Length % 2 != 0)
				Array.Resize(ref writeRegisters, writeRegisters.Length + 1);
			// The extra 9 bytes are address, function, two address bytes, two count bytes, a byte
			// count and two CRC bytes.
			var bytes = new byte[writeRegisters.Length + 9];
			bytes[0] = moduleAddress;
			bytes[1] = (byte)EModbusFunctionCode.WriteMultipleRegisters;
			var startAddressBytes = BitConverter.GetBytes(startingRegisterAddress);
			// On a little-endian host, index 1 of BitConverter output is the high byte, so the
			// address goes big-endian.
			bytes[2] = startAddressBytes[1];
			bytes[3] = startAddressBytes[0];
			var registersCountBytes = BitConverter.GetBytes(writeRegisters.Length % 2 == 0 ? writeRegisters.Length / 2 : writeRegisters.Length / 2 + 1);
			var index = 4;
			bytes[index++] = registersCountBytes[1];
			bytes[index++] = registersCountBytes[0];
			bytes[index++] = (byte)writeRegisters.Length;
			// Input pairs arrive low byte first and are swapped, so {0x34, 0x12} goes out as 0x12
			// 0x34.
			for (var i = 0; i < writeRegisters.Length; i += 2)
			{
				bytes[index + i] = writeRegisters[i + 1];
				bytes[index + i + 1] = writeRegisters[i];
			}

			var crc = Crc16.Calculate(bytes, bytes.Length - 2);
			bytes[bytes.Length - 2] = crc.High;
			bytes[bytes.Length - 1] = crc.Low;
			return bytes;
		}


		static byte[] GetSingleWriteCommandBytes(byte moduleAddress, int registerAddress, IList<byte> writeRegisters)
		{
			var adr = BitConverter.GetBytes(registerAddress);
			// The value's high byte is writeRegisters[1], or 0 if only one byte is given. Bytes
			// past the second are ignored.
			var command = new byte[] { moduleAddress, (byte)EModbusFunctionCode.WriteSingleRegisters, adr[1], adr[0], writeRegisters.Count == 1 ? (byte)0 : writeRegisters[1], writeRegisters[0], 0, 0 };
			var crc = Crc16.Calculate(command, 6);
			command[6] = crc.High;
			command[7] = crc.Low;
			return command;
		}

		static byte[] GetReadCommandBytes(byte moduleAddress, int registerAddress, int length)
		{
			var adr = BitConverter.GetBytes(registerAddress);
			// Byte lengths above 1 round up to registers, so 5 gives 3. A length of 1 or less is
			// used as it stands.
			var lengthInField = length > 1 ? (length % 2 > 0) ? (length / 2 + 1) : length / 2 : length;
			var command = new byte[] { moduleAddress, (byte)EModbusFunctionCode.ReadHoldingRegisters, adr[1], adr[0], BitConverter.GetBytes(lengthInField)[1], BitConverter.GetBytes(lengthInField)[0], 0, 0 };
			var crc = Crc16.Calculate(command, 6);
			command[6] = crc.High;
			command[7] = crc.Low;
			return command;
		}
		#endregion
	}
}
