/*
 * Runs ModbusRtuOverTcpCommunicator against an in-process ModbusDevice that has 64 registers on a
 * free loopback port, using the public connect, read, write and queue calls. Each test gets a
 * fresh device and communicator from the constructor, and Dispose closes both. Tests watch the
 * device through RequestReceived, which runs on the device's connection thread before the reply is
 * sent. A handler that blocks there keeps the link busy, so the test can queue requests behind it.
 * Register content follows byte addressing, where byte address 2n is the low byte of word n and 2n
 * + 1 its high byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ModuleConfigurator.Communicators.CommunicatorBase;
using ModuleConfigurator.Communicators.ModbusRtu;
using ModuleConfigurator.Communicators.ModbusRtu.Properties;
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.PortControllers;
using ModuleConfigurator.Stubs;
using ModuleConfigurator.XmlModuleConfigurationsProvider;
using Xunit;

namespace ModuleConfigurator.Tests
{
    /// <summary>
    /// The TCP communicator as the program drives it, through ICommunicator, against the device
    /// stand-in.
    /// </summary>
    public class ModbusRtuCommunicatorTests : IDisposable
    {
        private const byte SlaveAddress = 17;
        /// <summary>
        /// This is the upper bound for every wait, so a hung communicator fails the test instead of
        /// blocking the run.
        /// </summary>
        private const int WaitMs = 10000;
        private readonly ModbusDevice device = new ModbusDevice(0, SlaveAddress, 64);
        private readonly ModbusRtuOverTcpCommunicator communicator;

        public ModbusRtuCommunicatorTests()
        {
            // ModuleAddress must match the device's slave address, since the device leaves frames
            // for any other address unanswered.
            communicator = new ModbusRtuOverTcpCommunicator { IpAddress = "127.0.0.1", IpPort = device.Port, ModuleAddress = SlaveAddress };
        }

        public void Dispose()
        {
            communicator.Dispose();
            device.Dispose();
        }

        [Fact]
        public void ReadPutsTheDevicesWordsIntoContentLowByteFirst()
        {
            device.Registers[0] = 0x1234;
            device.Registers[2] = 0x9ABC;
            var word = Reg(0, 2);
            // Byte address 5 is the high byte of word 2.
            var oddByte = Reg(5, 1);
            Connect();

            communicator.Read(new[] { word, oddByte });

            // Word 0 holds 0x1234, so its bytes come back low first, 0x34 then 0x12, while the
            // one-byte register at odd address 5 gets only the high byte 0x9A of 0x9ABC.
            Assert.Equal(new byte[] { 0x34, 0x12 }, word.Content);
            Assert.Equal(new byte[] { 0x9A }, oddByte.Content);
        }

        [Fact]
        public void WriteFillsTheDeviceImageAndACommandGoesOutAs06()
        {
            var functions = new List<byte>();
            // The handler runs on the device's connection thread, so the list is locked; 0x08
            // connection tests are filtered out of the check below.
            device.RequestReceived += f => { lock (functions) functions.Add(f[1]); };
            Connect();

            // Byte address 9 is the high byte of word 4.
            communicator.Write(new[] { Reg(4, 4, 0x11, 0x22, 0x33, 0x44), Reg(9, 1, 0x55) });
            // The second argument sends this one-word write as a command, which reaches the device
            // as function 0x06, while the two registers of the plain write above each go out as
            // 0x10.
            communicator.Write(new[] { Reg(10, 2, 0x01, 0x02) }, true);

            // Bytes 4 to 7 fill words 2 and 3 low byte first; the one-byte write at 9 sets word 4
            // to 0x5500 with a zero low byte; bytes 10 and 11 make word 5 0x0201.
            Assert.Equal(new ushort[] { 0x2211, 0x4433, 0x5500, 0x0201 }, device.Registers.Skip(2).Take(4));
            lock (functions)
                Assert.Equal(new byte[] { 0x10, 0x10, 0x06 }, functions.Where(f => f != 0x08));
        }

        [Fact]
        public void AReadLongerThanMaxReadWriteByteLengthGoesOutAsSeveralRequests()
        {
            // Word i holds 0x1110 * i + 1, so word 3, for example, is 0x3331, and each word's
            // bytes can be told apart in Content.
            for (var i = 0; i < 7; i++)
                device.Registers[i] = (ushort) (0x1110 * i + 1);
            var reads = 0;
            // Interlocked is used because the handler runs on the device's thread while the test
            // thread reads the count.
            device.RequestReceived += f => { if (f[1] == 0x03) Interlocked.Increment(ref reads); };
            // With at most 4 bytes per request, the 14 bytes of both registers need at least four
            // reads, and the test expects exactly four 0x03 frames.
            communicator.MaxReadWriteByteLength = 4;
            var large = Reg(0, 10);
            var next = Reg(10, 4);
            Connect();

            communicator.Read(new[] { large, next });

            Assert.Equal(new byte[] { 0x01, 0x00, 0x11, 0x11, 0x21, 0x22, 0x31, 0x33, 0x41, 0x44 }, large.Content);
            Assert.Equal(new byte[] { 0x51, 0x55, 0x61, 0x66 }, next.Content);
            Assert.Equal(4, reads);
        }

        [Fact]
        public void AnAddressTheDeviceRefusesEndsTheRequestInErrorWithAMessage()
        {
            Connect();

            // Byte address 200 lies past the 64 registers, so the device replies with exception
            // code 2, and the communicator's message formatted with that code must appear in
            // ErrorMessage.
            var callback = Run(action => communicator.BeginRead(new[] { Reg(200, 2) }, ECommunicatorRequestPriority.Normal, action));

            Assert.Equal(ECommunicatorRequestState.CompleteWithError, callback.State);
            Assert.Contains(string.Format(Resources.ExceptionResponse, 2), callback.ErrorMessage);
        }

        [Fact]
        public void ADeviceThatStopsAnsweringDisconnectsTheCommunicator()
        {
            var period = ModbusRtuCommunicatorBase.TestConnectionPeriodMs;
            // The period is static and shared by every communicator in the process, so it is
            // shortened here to notice the lost device quickly and restored in finally.
            ModbusRtuCommunicatorBase.TestConnectionPeriodMs = 50;
            try
            {
                using (var disconnected = new ManualResetEventSlim())
                {
                    communicator.ConnectionChanged += (s, e) => { if (!e.IsConnected) disconnected.Set(); };
                    Connect();

                    // Closing the device drops the connection, and the communicator must report
                    // the loss through ConnectionChanged with IsConnected false.
                    device.Dispose();

                    Assert.True(disconnected.Wait(WaitMs));
                    Assert.False(communicator.IsConnected);
                }
            }
            finally
            {
                ModbusRtuCommunicatorBase.TestConnectionPeriodMs = period;
            }
        }

        [Fact]
        public void ADisconnectCancelsTheRequestInFlightAndTheWaitingOnes()
        {
            // Two bytes per request split the 6-byte read into three packets, so progress is
            // reported between them.
            communicator.MaxReadWriteByteLength = 2;
            using (var pendingQueued = new ManualResetEventSlim())
            using (var finished = new CountdownEvent(2))
            {
                // Every 0x03 request is held at the device until the low-priority read has been
                // queued, so the disconnect comes while the first read is in flight and the second
                // is still waiting.
                device.RequestReceived += f =>
                {
                    if (f[1] == 0x03)
                        pendingQueued.Wait(WaitMs);
                };
                Connect();

                var cutShort = communicator.BeginRead(new[] { Reg(0, 6) }, ECommunicatorRequestPriority.Normal, f =>
                {
                    // After the first of its three packets.
                    if (f.State == ECommunicatorRequestState.InProcess && f.PercentageProgress > 0 && communicator.IsConnected)
                        communicator.Disconnect();
                    else if (f.State != ECommunicatorRequestState.InProcess)
                        finished.Signal();
                });
                // Queued at Low behind the first read, this one is still waiting when the
                // disconnect comes.
                var pending = communicator.BeginRead(new[] { Reg(8, 2) }, ECommunicatorRequestPriority.Low, f =>
                {
                    if (f.State != ECommunicatorRequestState.InProcess)
                        finished.Signal();
                });
                pendingQueued.Set();

                // Both callbacks must reach a final state, and both must be Canceled rather than
                // ending in error.
                Assert.True(finished.Wait(WaitMs));
                Assert.Equal(ECommunicatorRequestState.Canceled, cutShort.State);
                Assert.Equal(ECommunicatorRequestState.Canceled, pending.State);
            }
        }

        [Fact]
        public void QueuedRequestsAreServedByPriorityAndInTurnWithinOne()
        {
            var served = new List<int>();
            using (var holding = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                // f[3] is the low byte of the start word, so it is the word number i that request
                // i reads.
                device.RequestReceived += f =>
                {
                    if (f[1] != 0x03)
                        return;
                    // Word 40 holds the link while the others are queued.
                    if (f[3] == 40)
                    {
                        holding.Set();
                        release.Wait(WaitMs);
                    }
                    else
                        lock (served)
                            served.Add(f[3]);
                };
                Connect();
                // Byte address 80 is word 40, whose read blocks at the device until release, so
                // the six requests below all queue behind it.
                communicator.BeginRead(new[] { Reg(80, 2) }, ECommunicatorRequestPriority.Normal);
                Assert.True(holding.Wait(WaitMs));

                var priorities = new[]
                {
                    ECommunicatorRequestPriority.Low, ECommunicatorRequestPriority.Normal, ECommunicatorRequestPriority.High,
                    ECommunicatorRequestPriority.System, ECommunicatorRequestPriority.VeryHigh, ECommunicatorRequestPriority.Normal
                };
                using (var finished = new CountdownEvent(priorities.Length))
                {
                    // Request i reads word i.
                    for (var i = 0; i < priorities.Length; i++)
                        communicator.BeginRead(new[] { Reg(2 * i, 2) }, priorities[i], f =>
                        {
                            if (f.State != ECommunicatorRequestState.InProcess)
                                finished.Signal();
                        });
                    release.Set();

                    Assert.True(finished.Wait(WaitMs));
                }
            }
            // System goes first, then VeryHigh and High, then the two Normal requests in the order
            // they were queued, and Low last.
            Assert.Equal(new[] { 3, 4, 2, 1, 5, 0 }, served);
        }

        [Fact]
        public void ARequestWhoseTransportThrowsEndsInErrorAndTheQueueGoesOn()
        {
            using (var throwing = new ThrowingCommunicator { IpAddress = "127.0.0.1", IpPort = device.Port, ModuleAddress = SlaveAddress })
            using (var finished = new CountdownEvent(2))
            {
                Connect(throwing);
                Action<CommunicatorRequestCallback> signal = f =>
                {
                    if (f.State != ECommunicatorRequestState.InProcess)
                        finished.Signal();
                };

                // LostWord * 2 is the byte address of word 20, which the override throws on; the
                // Low read queued behind it must still complete.
                var failed = throwing.BeginRead(new[] { Reg(ThrowingCommunicator.LostWord * 2, 2) }, ECommunicatorRequestPriority.Normal, signal);
                var next = throwing.BeginRead(new[] { Reg(0, 2) }, ECommunicatorRequestPriority.Low, signal);

                Assert.True(finished.Wait(WaitMs));
                Assert.Equal(ECommunicatorRequestState.CompleteWithError, failed.State);
                Assert.Contains(ThrowingCommunicator.Message, failed.ErrorMessage);
                Assert.Equal(ECommunicatorRequestState.CompletedWithSuccess, next.State);
            }
        }

        [Fact]
        public void OpeningASerialPortWithNoNameLeavesItClosedInsteadOfThrowing()
        {
            // As when a scan starts with no port chosen.
            using (var controller = new SerialPortController(null, 19200, 1000))
            {
                controller.InitOrReconnect();

                Assert.False(controller.IsConnected);
            }
        }

        /// <summary>
        /// Waits for the BeginConnect callback, then requires the link to be up, so a test that
        /// calls it always starts connected.
        /// </summary>
        private void Connect(ModbusRtuOverTcpCommunicator target = null)
        {
            target = target ?? communicator;
            using (var connected = new ManualResetEventSlim())
            {
                target.BeginConnect(connected.Set);
                Assert.True(connected.Wait(WaitMs));
            }
            Assert.True(target.IsConnected);
        }

        /// <summary>
        /// Starts a request with a callback that signals on the first state other than InProcess,
        /// and returns the request's callback object once it has finished.
        /// </summary>
        private static CommunicatorRequestCallback Run(Func<Action<CommunicatorRequestCallback>, CommunicatorRequestCallback> begin)
        {
            using (var finished = new ManualResetEventSlim())
            {
                var callback = begin(f =>
                {
                    if (f.State != ECommunicatorRequestState.InProcess)
                        finished.Set();
                });
                Assert.True(finished.Wait(WaitMs));
                return callback;
            }
        }

        /// <summary>
        /// Its transport throws on a read of one word, as a serial port does when its adapter is
        /// pulled.
        /// </summary>
        private class ThrowingCommunicator : ModbusRtuOverTcpCommunicator
        {
            public const int LostWord = 20;
            public const string Message = "The port is closed.";

            protected override byte[] ExecuteSimpleRequest(ICommunicatorRequest request)
            {
                // Data is the RTU frame, where byte 1 is the function and byte 3 the low byte of
                // the start word, so this throws only on a read starting at word 20.
                if (request.Data[1] == 0x03 && request.Data[3] == LostWord)
                    throw new InvalidOperationException(Message);
                return base.ExecuteSimpleRequest(request);
            }
        }

        /// <summary>
        /// A register of the layout, as the XML provider makes it, holding content.
        /// </summary>
        private static XmlRegister Reg(int address, int size, params byte[] content)
        {
            var register = new XmlRegister(address, size, ERegisterAccessMode.ReadWrite);
            // The given bytes fill Content from its first byte; with none given, Content keeps
            // what the register was created with.
            content.CopyTo(register.Content, 0);
            return register;
        }
    }
}
