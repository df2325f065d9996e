/*
 * Checks the Modbus RTU frames that ModbusRtuRequests builds for reads, writes, commands and the
 * connection test, along with the response sizes each request expects. Each test compares a whole
 * frame byte for byte, so the register numbering, word order and CRC are all checked together. The
 * last test checks Crc16 on its own and shows how a request recognises an exception reply by its
 * function byte.
 */
using ModuleConfigurator.Communicators.ModbusCommon;
using Xunit;

namespace ModuleConfigurator.Tests
{
    public class ModbusRtuRequestsTests
    {
        [Fact]
        public void ReadFrameCarriesRegisterNumberCountAndCrc()
        {
            // Byte address 16 is register 8; 4 bytes are 2 registers.
            var request = ModbusRtuRequests.GetReadRequest(1, 16, 4);

            // The frame is slave 1, function 0x03, start register 8 and count 2, each as two bytes
            // with the high byte first, followed by the CRC.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x08, 0x00, 0x02, 0x45, 0xC9 }, request.Data);
            // The 9 bytes are address, function and byte count, then the 4 data bytes and the 2
            // CRC bytes.
            Assert.Equal(9, request.SuccessResponseSize);
            // An exception reply is address, function, exception code and CRC, which comes to 5
            // bytes.
            Assert.Equal(5, request.ErrorResponseSize);
            // One byte still reads a whole register.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x08, 0x00, 0x01, 0x05, 0xC8 }, ModbusRtuRequests.GetReadRequest(1, 16, 1).Data);
            // This is 3 header bytes, 2 data bytes for the single register and 2 CRC bytes.
            Assert.Equal(7, ModbusRtuRequests.GetReadRequest(1, 16, 1).SuccessResponseSize);
        }

        [Fact]
        public void WriteDataFrameSwapsEachWordToBigEndian()
        {
            // Byte address 10 is register 5, and the four bytes are two registers.
            var request = ModbusRtuRequests.GetWriteRequest(0x11, 10, new byte[] { 0x12, 0x34, 0x56, 0x78 }, false);

            // The frame uses function 0x10 with start register 5, count 2 and byte count 4, and
            // the bytes of each word go out high byte first.
            Assert.Equal(new byte[] { 0x11, 0x10, 0x00, 0x05, 0x00, 0x02, 0x04, 0x34, 0x12, 0x78, 0x56, 0x6B, 0x5B }, request.Data);
            // The reply echoes the address, function, start and count, then adds the CRC.
            Assert.Equal(8, request.SuccessResponseSize);
            // Empty data gives no request at all.
            Assert.Null(ModbusRtuRequests.GetWriteRequest(0x11, 10, new byte[0], false));
        }

        [Fact]
        public void CommandGoesOutAsWriteSingleRegister()
        {
            var request = ModbusRtuRequests.GetWriteRequest(0x11, 10, new byte[] { 0x34, 0x12 }, true);

            // A command goes out as function 0x06, and its two bytes 0x34,0x12 go out as the
            // big-endian value 0x1234.
            Assert.Equal(new byte[] { 0x11, 0x06, 0x00, 0x05, 0x12, 0x34, 0x96, 0x2C }, request.Data);
        }

        [Fact]
        public void TestConnectionIsAnEchoFrameMarkedAsTest()
        {
            var request = ModbusRtuRequests.GetTestConnectionRequest(1);

            // The frame is function 0x08 with sub-function 0 and zero data.
            Assert.Equal(new byte[] { 0x01, 0x08, 0x00, 0x00, 0x00, 0x00, 0xE0, 0x0B }, request.Data);
            Assert.True(request.IsTestRequest);
        }

        [Fact]
        public void CrcOfAKnownFrame_AndExceptionReplyDetection()
        {
            var crc = Crc16.Calculate(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01 }, 6);
            Assert.Equal(0x84, crc.High);
            Assert.Equal(0x0A, crc.Low);

            var request = ModbusRtuRequests.GetReadRequest(1, 0, 2);
            // A function byte with its high bit set, 0x83, marks an exception reply.
            Assert.True(request.IsResponseError(new byte[] { 0x01, 0x83, 0x02, 0, 0 }));
            Assert.False(request.IsResponseError(new byte[] { 0x01, 0x03, 0x02, 0, 0 }));
            // A reply too short to hold a function byte does not count as an error.
            Assert.False(request.IsResponseError(new byte[] { 0x01 }));
        }
    }
}
