/*
 * Builds complete Modbus RTU request frames for reading and writing holding registers, reporting
 * the slave ID and testing a connection. Each public method lays out address, function code and
 * fields high byte first, appends the CRC over everything before it, and wraps the frame with its
 * expected success and exception reply sizes. Callers pass data as bytes; the helpers pair them
 * into 16-bit registers.
 */
using System;
using System.Collections.Generic;
using ModuleConfigurator.PortControllers;

namespace ModuleConfigurator.Communicators.ModbusCommon
{
    public static class ModbusRtuRequests
    {
        /// <summary>
        /// Returns null for null or empty data; a command request writes one register with 0x06,
        /// any other request writes all registers with 0x10.
        /// </summary>
        public static ModbusRtuRequest GetWriteRequest(byte moduleAddress, int address, byte[] writeData,
            bool isCommandRequest)
        {
            if (writeData == null || writeData.Length == 0)
                return null;
            // Both forms expect an 8-byte success reply and a 5-byte exception reply (address,
            // code, exception code, two CRC bytes).
            return isCommandRequest
                ? new ModbusRtuRequest(GetSingleWriteCommandBytes(moduleAddress, address, writeData), 8, 5)
                : new ModbusRtuRequest(GetMultipleWriteCommandBytes(moduleAddress, address, writeData), 8, 5);
        }

        public static ModbusRtuRequest GetReadRequest(byte moduleAddress, int registerAddress, int length)
        {
            // The five fixed bytes are address, function code, byte count and two CRC bytes.
            const int ReadResponseSizeExceptData = 5;

            int responseSize;
            // Data bytes are rounded up to whole registers: length 1 gives 7, length 3 gives 5 + 3
            // + 1 = 9, and length 4 gives 9.
            if (length == 1)
                responseSize = ReadResponseSizeExceptData + 2;
            else
                responseSize = (length % 2) > 0
                    ? ReadResponseSizeExceptData + length + 1
                    : ReadResponseSizeExceptData + length;
            return new ModbusRtuRequest(GetReadCommandBytes(moduleAddress, registerAddress, length), responseSize, 5);
        }

        public static ModbusRtuRequest GetIdentityInfoRequest(byte address)
        {
            // This frame carries no data, only address, code and the CRC over those two bytes.
            byte[] request = new byte[4];
            request[0] = address;
            request[1] = (byte) EModbusFunctionCode.ReportSlaveId;
            Crc16 crc = Crc16.Calculate(request, 2);
            request[2] = crc.High;
            request[3] = crc.Low;

            return new ModbusRtuRequest(request, 13, 5);
        }

        public static ModbusRtuRequest GetTestConnectionRequest(byte moduleAddress)
        {
            // Bytes 2 to 5 stay zero, and the expected 8-byte success reply is the same size as
            // the request.
            byte[] command = new byte[8];
            command[0] = moduleAddress;
            command[1] = (byte) EModbusFunctionCode.TestConnection;

            Crc16 crc = Crc16.Calculate(command, 6);
            command[6] = crc.High;
            command[7] = crc.Low;

            return new ModbusRtuRequest(command, 8, 5, true);
        }

        private static byte[] GetMultipleWriteCommandBytes(byte moduleAddress, int startingRegisterAddress,
            byte[] writeRegisters)
        {
            // An odd byte count gets a trailing zero so the bytes pair into registers, e.g. 3
            // bytes become 4.
            if (writeRegisters.Length%2 != 0)
            {
                byte[] paddedWriteRegisters = new byte[writeRegisters.Length + 1];
                Array.Copy(writeRegisters, paddedWriteRegisters, writeRegisters.Length);
                writeRegisters = paddedWriteRegisters;
            }

            // The nine extra bytes are address, code, two start bytes, two count bytes, byte count
            // and two CRC bytes.
            byte[] dataToWrite = new byte[writeRegisters.Length + 9];
            dataToWrite[0] = moduleAddress;
            dataToWrite[1] = (byte) EModbusFunctionCode.WriteMultipleRegisters;

            // On a little-endian host, index 1 is the high byte and index 0 the low byte, so only
            // the low 16 bits of the address are sent, high byte first.
            byte[] arrayBuffer = BitConverter.GetBytes(startingRegisterAddress);
            dataToWrite[2] = arrayBuffer[1];
            dataToWrite[3] = arrayBuffer[0];

            int offset = 4;
            // The padded data holds 2 bytes per register, e.g. 4 bytes give 2 registers.
            int lengthToWrite = writeRegisters.Length%2 == 0
                ? writeRegisters.Length/2
                : (writeRegisters.Length/2) + 1;
            arrayBuffer = BitConverter.GetBytes(lengthToWrite);
            dataToWrite[offset] = arrayBuffer[1];
            dataToWrite[offset + 1] = arrayBuffer[0];
            offset += 2;

            dataToWrite[offset] = (byte) writeRegisters.Length;
            offset++;

            // Each input pair holds a register low byte first, and the frame sends it high byte
            // first: input 0x34, 0x12 is sent as 0x12, 0x34.
            for (int i = 0; i < writeRegisters.Length; i += 2)
            {
                dataToWrite[offset + i] = writeRegisters[i + 1];
                dataToWrite[offset + i + 1] = writeRegisters[i];
            }

            Crc16 crc = Crc16.Calculate(dataToWrite, dataToWrite.Length - 2);
            dataToWrite[dataToWrite.Length - 2] = crc.High;
            dataToWrite[dataToWrite.Length - 1] = crc.Low;

            return dataToWrite;
        }

        private static byte[] GetSingleWriteCommandBytes(byte moduleAddress, int startingRegisterAddress,
            IList<byte> writeRegisters)
        {
            byte[] commandBuffer = new byte[8];
            commandBuffer[0] = moduleAddress;
            commandBuffer[1] = (byte) EModbusFunctionCode.WriteSingleRegisters;
            byte[] arrayBuffer = BitConverter.GetBytes(startingRegisterAddress);
            commandBuffer[2] = arrayBuffer[1];
            commandBuffer[3] = arrayBuffer[0];
            // Index 0 is taken as the low byte and index 1 as the high byte; a single byte gets a
            // zero high byte, and any bytes past index 1 are ignored.
            commandBuffer[4] = writeRegisters.Count == 1 ? (byte) 0 : writeRegisters[1];
            commandBuffer[5] = writeRegisters[0];
            Crc16 crc = Crc16.Calculate(commandBuffer, 6);
            commandBuffer[6] = crc.High;
            commandBuffer[7] = crc.Low;
            return commandBuffer;
        }

        private static byte[] GetReadCommandBytes(byte moduleAddress, int registerAddress, int length)
        {
            int registersToRead;
            // The byte length is turned into a register count rounded up, e.g. 5 bytes give 3
            // registers, while 0 and 1 pass unchanged.
            if (length <= 1)
                registersToRead = length;
            else
            {
                registersToRead = (length%2) > 0 ? (length/2) + 1 : (length/2);
            }

            byte[] commandBuffer = new byte[8];
            commandBuffer[0] = moduleAddress;
            commandBuffer[1] = (byte) EModbusFunctionCode.ReadHoldingRegisters;
            commandBuffer[2] = BitConverter.GetBytes(registerAddress)[1];
            commandBuffer[3] = BitConverter.GetBytes(registerAddress)[0];

            commandBuffer[4] = BitConverter.GetBytes(registersToRead)[1];
            commandBuffer[5] = BitConverter.GetBytes(registersToRead)[0];
            Crc16 crc = Crc16.Calculate(commandBuffer, 6);
            commandBuffer[6] = crc.High;
            commandBuffer[7] = crc.Low;
            return commandBuffer;
        }
    }
}
