using System;
using ModuleConfigurator.Communicators.CommunicatorBase;
using ModuleConfigurator.Communicators.ModbusCommon;
using ModuleConfigurator.Communicators.ModbusRtu.Properties;
using ModuleConfigurator.PortControllers;

namespace ModuleConfigurator.Communicators.ModbusRtu
{
    /// <summary>
    /// Modbus RTU frames over a port controller; the serial and the TCP communicator differ only in
    /// the controller they open.
    /// </summary>
    public abstract class ModbusRtuCommunicatorBase : CommunicatorBase.CommunicatorBase
    {
        /// <summary>
        /// 0x10 carries at most 123 registers; a group that starts at an odd byte address takes one
        /// word more, so 244 bytes always fit.
        /// </summary>
        private const int LargestReadWriteByteLength = 244;
        protected const int PortWriteTimeOutMs = 1000;
        protected const int PortReadTimeOutMs = 1000;

        private int maxReadWriteByteLength = LargestReadWriteByteLength;
        private IPortController portController;
        /// <summary>
        /// Bytes in front of the first asked-for byte in the reply to the request being executed;
        /// set and read on the same thread under the request lock.
        /// </summary>
        private int readDataOffset;

        protected ModbusRtuCommunicatorBase()
        {
            ModuleAddress = 1;
        }

        public byte ModuleAddress { get; set; }

        /// <summary>
        /// Whole registers only and at most LargestReadWriteByteLength; a value below one register
        /// (as when a layout gives none) keeps the largest.
        /// </summary>
        public override int MaxReadWriteByteLength
        {
            get { return maxReadWriteByteLength; }
            set
            {
                maxReadWriteByteLength = value < 2
                    ? LargestReadWriteByteLength
                    : Math.Min(value, LargestReadWriteByteLength) / 2 * 2;
            }
        }

        protected abstract IPortController CreatePortController();

        protected override void DoConnection()
        {
            portController = CreatePortController();
            portController.InitOrReconnect();
            if (!portController.IsConnected)
                throw new InvalidOperationException(Resources.PortNotOpened);
        }

        protected override void DoDisconnection()
        {
            var controller = portController;
            portController = null;
            if (controller != null)
                controller.Dispose();
        }

        protected override void DoTestConnection()
        {
            var result = ExecuteRequestWithRepeat(ModbusRtuRequests.GetTestConnectionRequest(ModuleAddress));
            if (!result.IsSuccess)
                throw new InvalidOperationException(result.ErrorMessage);
        }

        protected override byte[] ExecuteSimpleRequest(ICommunicatorRequest request)
        {
            var readRequest = request as ModbusRtuReadRequest;
            readDataOffset = readRequest != null ? readRequest.DataOffset : 0;
            var controller = portController;
            // A lost port answers with no bytes, which the parser reports as no response.
            return (controller != null ? controller.ExecuteCommand((PortControllerRequestBase) request) : null) ?? new byte[0];
        }

        /// <summary>
        /// The reply starts at the word that holds the first byte: for a group at an odd byte
        /// address the word's low byte comes first and ParseResponseData drops it.
        /// </summary>
        protected override ICommunicatorRequest GetReadRequest(int address, int size)
        {
            var dataOffset = address % AddressMultiplicator;
            return new ModbusRtuReadRequest(
                ModbusRtuRequests.GetReadRequest(ModuleAddress, address - dataOffset, size + dataOffset), dataOffset);
        }

        /// <summary>
        /// A group at an odd byte address is written from the word that holds it, its first byte
        /// as that word's high byte.
        /// </summary>
        protected override ICommunicatorRequest GetWriteRequest(int address, byte[] writeData, bool isCommand)
        {
            var dataOffset = address % AddressMultiplicator;
            if (dataOffset > 0)
            {
                var alignedData = new byte[dataOffset + writeData.Length];
                Array.Copy(writeData, 0, alignedData, dataOffset, writeData.Length);
                writeData = alignedData;
            }
            return ModbusRtuRequests.GetWriteRequest(ModuleAddress, address - dataOffset, writeData, isCommand);
        }

        /// <summary>
        /// Checks length, CRC, module address and function; an exception reply is an error with its
        /// code. A 0x03 reply's words, high byte first, become ReadData low byte first.
        /// </summary>
        protected override void ParseResponseData(byte[] response, byte[] request, ParseResult requestResult)
        {
            requestResult.ReadData = null;
            requestResult.State = ParseResult.EParseResultState.IsErrorAndRequiredRepeat;
            // Broadcast address 0 never answers, so a leading zero is a buffer nothing was read into.
            if (response.Length < 5 || response[0] == 0)
            {
                requestResult.ErrorMessage = Resources.NoResponse;
                return;
            }

            var crc = Crc16.Calculate(response, response.Length - 2);
            if (crc.High != response[response.Length - 2] || crc.Low != response[response.Length - 1])
                requestResult.ErrorMessage = Resources.CrcError;
            else if (response[0] != request[0] || (response[1] & 0x7F) != request[1])
                requestResult.ErrorMessage = Resources.WrongResponse;
            else if ((response[1] & 0x80) != 0)
                requestResult.ErrorMessage = string.Format(Resources.ExceptionResponse, response[2]);
            else
            {
                if (response[1] == (byte) EModbusFunctionCode.ReadHoldingRegisters)
                {
                    var readData = new byte[response.Length - 5 - readDataOffset];
                    for (var i = 0; i < readData.Length; i++)
                        readData[i] = response[3 + ((i + readDataOffset) ^ 1)];
                    requestResult.ReadData = readData;
                }
                requestResult.ErrorMessage = null;
                requestResult.State = ParseResult.EParseResultState.IsSuccess;
            }
        }

        /// <summary>
        /// A read request that remembers how many reply bytes come before the asked-for ones.
        /// </summary>
        private class ModbusRtuReadRequest : ModbusRtuRequest
        {
            public ModbusRtuReadRequest(ModbusRtuRequest request, int dataOffset)
                : base(request.Data, request.SuccessResponseSize, request.ErrorResponseSize)
            {
                DataOffset = dataOffset;
            }

            public int DataOffset { get; }
        }
    }
}
