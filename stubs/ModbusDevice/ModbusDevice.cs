// STAND-IN for the module, not part of the program: a Modbus RTU slave on TCP at
// 127.0.0.1 holding a 16-bit register image. It takes raw RTU frames (no MBAP header), one request
// at a time per connection, and answers 0x03 read, 0x10 write, 0x06 write single and 0x08 echo, each
// reply in one write; an address out of the image gets an exception reply (addr, fc|0x80, 2, crc);
// another slave address, a bad CRC or another function gets no answer. Tests start it in-process
// on a free port; `dotnet run --project stubs/ModbusDevice -- <port> <slave address> [<register>=<value> ...]`
// starts it for the program's TCP communicator, with the given registers preset.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ModuleConfigurator.Communicators.ModbusCommon;

namespace ModuleConfigurator.Stubs
{
    public class ModbusDevice : IDisposable
    {
        private const byte IllegalDataAddress = 2;
        private readonly List<Socket> connections = new List<Socket>();
        private readonly TcpListener listener;
        private readonly byte slaveAddress;

        /// <summary>
        /// Port 0 takes any free port; Port tells which.
        /// </summary>
        public ModbusDevice(int port, byte slaveAddress, int registerCount)
        {
            this.slaveAddress = slaveAddress;
            Registers = new ushort[registerCount];
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint) listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get; }

        /// <summary>
        /// The register image; register n is Registers[n].
        /// </summary>
        public ushort[] Registers { get; }

        /// <summary>
        /// Raised with each valid frame for this device before it is answered, on the connection's
        /// thread, so a handler that blocks holds the answer back.
        /// </summary>
        public event Action<byte[]> RequestReceived;

        public static void Main(string[] args)
        {
            using (var device = new ModbusDevice(int.Parse(args[0]), byte.Parse(args[1]), 0x10000))
            {
                // Optional presets after the slave address: <register>=<value>, register n being
                // the layout's byte address n * 2.
                for (int i = 2; i < args.Length; i++)
                {
                    var preset = args[i].Split('=');
                    device.Registers[int.Parse(preset[0])] = ushort.Parse(preset[1]);
                }
                Console.WriteLine("Modbus RTU device, slave address {0}, on 127.0.0.1:{1}. Enter stops it.", args[1], device.Port);
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Stops listening and drops every connection, as a module that is switched off.
        /// </summary>
        public void Dispose()
        {
            listener.Stop();
            lock (connections)
                connections.ForEach(x => x.Close());
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var connection = listener.AcceptSocket();
                    lock (connections)
                        connections.Add(connection);
                    new Thread(() => Serve(connection)) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is InvalidOperationException)
            {
                // The listener was stopped.
            }
        }

        private void Serve(Socket connection)
        {
            try
            {
                using (var stream = new NetworkStream(connection, true))
                {
                    while (true)
                    {
                        var frame = ReadFrame(stream);
                        var reply = frame != null ? Answer(frame) : null;
                        if (reply != null)
                            stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The connection was closed; an exception on this thread would end the process.
            }
        }

        /// <summary>
        /// Reads one frame, its length taken from the function code; for another function the
        /// bytes that came are dropped and null is returned.
        /// </summary>
        private static byte[] ReadFrame(NetworkStream stream)
        {
            var header = new byte[7];
            stream.ReadExactly(header, 0, 2);
            int headerLength = 2, length;
            switch ((EModbusFunctionCode) header[1])
            {
                case EModbusFunctionCode.ReadHoldingRegisters:
                case EModbusFunctionCode.WriteSingleRegisters:
                case EModbusFunctionCode.TestConnection:
                    length = 8;
                    break;
                case EModbusFunctionCode.WriteMultipleRegisters:
                    headerLength = 7;
                    stream.ReadExactly(header, 2, 5);
                    length = 9 + header[6];
                    break;
                default:
                    Thread.Sleep(50);
                    while (stream.DataAvailable)
                        stream.ReadByte();
                    return null;
            }
            var frame = new byte[length];
            Array.Copy(header, frame, headerLength);
            stream.ReadExactly(frame, headerLength, length - headerLength);
            return frame;
        }

        private byte[] Answer(byte[] frame)
        {
            var crc = Crc16.Calculate(frame, frame.Length - 2);
            if (frame[0] != slaveAddress || crc.High != frame[frame.Length - 2] || crc.Low != frame[frame.Length - 1])
                return null;
            RequestReceived?.Invoke(frame);

            var function = (EModbusFunctionCode) frame[1];
            var address = frame[2] << 8 | frame[3];
            // The count of registers for 0x03 and 0x10, the value for 0x06.
            var word = frame[4] << 8 | frame[5];
            var count = function == EModbusFunctionCode.TestConnection ? 0 : function == EModbusFunctionCode.WriteSingleRegisters ? 1 : word;
            if (address + count > Registers.Length)
                return WithCrc(new[] { frame[0], (byte) (frame[1] | 0x80), IllegalDataAddress });

            switch (function)
            {
                case EModbusFunctionCode.ReadHoldingRegisters:
                    var reply = new byte[3 + 2 * count];
                    reply[0] = frame[0];
                    reply[1] = frame[1];
                    reply[2] = (byte) (2 * count);
                    for (var i = 0; i < count; i++)
                    {
                        reply[3 + 2 * i] = (byte) (Registers[address + i] >> 8);
                        reply[4 + 2 * i] = (byte) Registers[address + i];
                    }
                    return WithCrc(reply);
                case EModbusFunctionCode.WriteSingleRegisters:
                    Registers[address] = (ushort) word;
                    return frame;
                case EModbusFunctionCode.WriteMultipleRegisters:
                    for (var i = 0; i < count; i++)
                        Registers[address + i] = (ushort) (frame[7 + 2 * i] << 8 | frame[8 + 2 * i]);
                    return WithCrc(new[] { frame[0], frame[1], frame[2], frame[3], frame[4], frame[5] });
                default:
                    // 0x08 echoes the request.
                    return frame;
            }
        }

        private static byte[] WithCrc(byte[] body)
        {
            var frame = new byte[body.Length + 2];
            body.CopyTo(frame, 0);
            var crc = Crc16.Calculate(body, body.Length);
            frame[body.Length] = crc.High;
            frame[body.Length + 1] = crc.Low;
            return frame;
        }
    }
}
