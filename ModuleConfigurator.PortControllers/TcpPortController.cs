/*
 * Talks to a device over TCP with the same request and reply rules as the serial controller.
 * InitOrReconnect replaces the socket and connects to IpAddress and IpPort on a helper thread.
 * ExecuteCommand sends one request and collects a fixed-length reply, shrinking it to the error
 * length when IsResponseError says so. State lives in the single _socket field, so ExecuteCommand
 * returns null until a connection has been made.
 */
using NLog;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModuleConfigurator.PortControllers
{
    public class TcpPortController : IPortController
    {
        private readonly int? _portReadTimeOut;
        private readonly int _portWriteTimeOut;
        private bool _isDisposed;
        private Socket _socket;

        private readonly Logger logger = LogManager.GetCurrentClassLogger();

        public TcpPortController(string ipAddress, int ipPort, int portWriteTimeOut, int? portReadTimeOut = null)
        {
            _isDisposed = false;
            IpAddress = ipAddress;
            IpPort = ipPort;
            _portReadTimeOut = portReadTimeOut;
            _portWriteTimeOut = portWriteTimeOut;
        }

        public string IpAddress { get; set; }
        public int IpPort { get; set; }

        /// <summary>
        /// Pause in milliseconds before each send; zero or less skips it, and the pause is traced.
        /// </summary>
        public int RequestTimeOut { get; set; }

        /// <summary>
        /// False without a socket, or if reading Connected throws; Connected reflects the socket's
        /// state as of its last operation, so a dropped peer may show only after a failed send or
        /// receive.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (_socket == null)
                    return false;

                var retVal = false;
                try
                {
                    retVal = _socket.Connected;
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }

                return retVal;
            }
        }

        /// <summary>
        /// An IpAddress that IPAddress.Parse rejects throws out of this method after the old socket
        /// has been closed; the socket is InterNetwork, so only IPv4 endpoints fit it.
        /// </summary>
        public void InitOrReconnect()
        {
            // закрытие старого подключения
            CloseSocket();

            // подключаемся к удаленному хосту
            var ipPoint = new IPEndPoint(IPAddress.Parse(IpAddress), IpPort);

            // создаем сокет для прослушки
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
                      {
                          SendTimeout = _portWriteTimeOut
                      };
            // ReceiveTimeout is set only when a read timeout was given; otherwise the socket keeps
            // its default, and Receive can block until data arrives or the peer closes.
            if (_portReadTimeOut != null)
                _socket.ReceiveTimeout = (int) _portReadTimeOut;

            try
            {
                var thread = new Thread(
                    () =>
                        {
                            try
                            {
                                // Connect errors are swallowed without logging and show only as
                                // IsConnected staying false.
                                _socket.Connect(ipPoint);
                            }
                            catch
                            {
                            }
                        })
                         {
                             IsBackground = true
                         };
                thread.Start();
                // Waits at most 4 seconds for the connection; after a longer wait the thread is
                // aborted below.
                if (thread.Join(4000))
                    return;

                try
                {
                    // прерываем поток открытия порта
                    thread.Abort();
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // возможно открыть не получилось
            }
        }

        /// <summary>
        /// Returns null when not connected, or when Send throws, in which case the socket is
        /// closed; otherwise returns the reply buffer.
        /// </summary>
        public byte[] ExecuteCommand(PortControllerRequestBase requestCommand)
        {
            byte[] receiveBuffer = null;
            if (IsConnected)
            {
                if (RequestTimeOut > 0)
                {
                    Thread.Sleep(RequestTimeOut);
                    logger.Trace(string.Format("request timeout {0} ms.", RequestTimeOut));
                }

                var dataPacket = requestCommand.Data;
                receiveBuffer = new byte[requestCommand.SuccessResponseSize];

                // Requests and replies are traced as hyphen-separated hex from
                // BitConverter.ToString.
                logger.Trace(string.Format("Request: " + BitConverter.ToString(dataPacket)));
                logger.Trace(string.Format("Expected: {0} bytes", requestCommand.SuccessResponseSize));

                try
                {
                    logger.Trace(string.Format("Sent {0} bytes", _socket.Send(dataPacket)));
                }
                catch
                {
                    //На случай если коннект отвалился (перепутаны ip/port, сгорели сетевые
                    //модули, оборвался кабель/питание)
                    CloseSocket();
                    return null;
                }

                Thread.Sleep(20);

                try
                {
                    int actuallyReceivedSize;
                    var receivedSize = 0;
                    // Ends when the buffer is full, or when Receive returns 0 because the peer
                    // closed. It also ends when an exception such as a receive timeout is thrown
                    // and logged, leaving the partly filled buffer to be returned.
                    do
                    {
                        logger.Trace(string.Format("Available bytes is socket: {0}", _socket.Available));
                        // Each Receive appends after the bytes already received, so a reply split
                        // across packets is put together.
                        actuallyReceivedSize = _socket.Receive(receiveBuffer, receivedSize, receiveBuffer.Length - receivedSize, SocketFlags.None);
                        receivedSize += actuallyReceivedSize;
                        logger.Trace(string.Format("Received {0} bytes", actuallyReceivedSize));
                        logger.Trace(string.Format("Response: " + BitConverter.ToString(receiveBuffer)));
                        // A reply that is complete ends the loop at once.
                        if (receivedSize >= receiveBuffer.Length)
                        {
                            logger.Trace("Message accepted in full");
                            break;
                        }
                        // Example: with SuccessResponseSize 12 and ErrorResponseSize 5, a first
                        // Receive of 5 bytes that IsResponseError flags turns the buffer into
                        // those 5 bytes, receivedSize 5 is no longer below 5, and the loop ends
                        // with the error reply.
                        if (requestCommand.IsResponseError(receiveBuffer))
                        {
                            var errResponse = new byte[requestCommand.ErrorResponseSize];
                            Array.Copy(receiveBuffer, errResponse, errResponse.Length);
                            receiveBuffer = errResponse;
                            logger.Trace("Failed response: " + BitConverter.ToString(errResponse));
                        }
                    } while (actuallyReceivedSize > 0 && receivedSize < receiveBuffer.Length);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }

            return receiveBuffer;
        }

        public void Close()
        {
            CloseSocket();
        }

        /// <summary>
        /// The body runs once: the flag is set in finally, so later calls only write the opening
        /// trace line and return; closing errors are logged, not thrown.
        /// </summary>
        public void Dispose()
        {
            logger.Trace("Disposing 'TcpPortController' .....");

            // проверка, что еще не был вызван Dispose.
            if (_isDisposed)
                return;

            // Освобождаем managed-ресурсы
            try
            {
                try
                {
                    CloseSocket();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
            finally
            {
                _isDisposed = true;
                GC.SuppressFinalize(this);

                logger.Trace("'TcpPortController' is disposed.");
            }
        }

        /// <summary>
        /// Shuts down and closes the socket only while it is connected, then always disposes it,
        /// logging errors from each step; _socket still refers to the disposed socket, so
        /// IsConnected then reads its Connected value.
        /// </summary>
        private void CloseSocket()
        {
            logger.Trace("Closing socket .....");
            if (_socket == null)
                return;

            try
            {
                if (IsConnected)
                {
                    _socket.Shutdown(SocketShutdown.Both);
                    logger.Trace("Socket is shutdown.");
                    _socket.Close();
                    logger.Trace("Socket is closed.");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            try
            {
                logger.Trace("Socket disposing ....");
                _socket.Dispose();
                logger.Trace("Socket is disposed.");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
