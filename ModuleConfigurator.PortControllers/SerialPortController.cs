/*
 * Talks to a device over a serial port. InitOrReconnect builds and opens a SerialPort from
 * PortName and PortSpeed. ExecuteCommand writes one request and reads a reply of fixed length,
 * shrinking it to the error length when the request's IsResponseError says so. Close and Dispose
 * release the port. All calls share the single _comPort field, so ExecuteCommand returns null
 * until InitOrReconnect has opened a port; the static GetFilteredComPort lists serial ports, found
 * through WMI and the registry, for choosing PortName.
 */
using ModuleConfigurator.CommonLibrary;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;

namespace ModuleConfigurator.PortControllers
{
    public class SerialPortController : IPortController
    {
        private readonly int _portWriteTimeOut;
        private readonly int? _portReadTimeOut;
        private SerialPort _comPort;
        private bool _isDisposed;

        private readonly Logger logger = LogManager.GetCurrentClassLogger();

        public SerialPortController(string portName, int portSpeed, int portWriteTimeOut, int? portReadTimeOut = null)
        {
            _isDisposed = false;
            PortName = portName;
            PortSpeed = portSpeed;
            _portReadTimeOut = portReadTimeOut;
            _portWriteTimeOut = portWriteTimeOut;
        }

        public string PortName { get; set; }
        public int PortSpeed { get; set; }

        /// <summary>
        /// Pause in milliseconds taken before each request is written; zero or less skips it.
        /// </summary>
        public int RequestTimeOut { get; set; }

        /// <summary>
        /// False when no port has been created yet, and when reading IsOpen throws, which is
        /// logged.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (_comPort == null)
                    return false;

                var retVal = false;
                try
                {
                    retVal = _comPort.IsOpen;
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Always closes and disposes the previous port first, so calling this again reconnects; a
        /// failure to open is only logged and shows up as IsConnected being false.
        /// </summary>
        public void InitOrReconnect()
        {
            // закрытие старого подключения
            CloseComPort();

            // With no port chosen there is nothing to open; IsConnected stays false.
            if (string.IsNullOrEmpty(PortName))
                return;

            // Without an explicit read timeout it is ceil(120000 / PortSpeed) + 1 ms; for example
            // 9600 baud gives ceil(12.5) + 1 = 14 ms.
            _comPort = new SerialPort
                       {
                           Handshake = Handshake.None,
                           WriteTimeout = _portWriteTimeOut,
                           ReadTimeout = _portReadTimeOut ?? ((int) Math.Ceiling(120000d/PortSpeed) + 1),
                           PortName = PortName,
                           BaudRate = PortSpeed,
                           WriteBufferSize = 1024
                       };

            try
            {
                // открываем порт из нового потока, чтобы по буду
                // это было прервано, если заблокируется
                var thread = new Thread(
                    () =>
                        {
                            try
                            {
                                _comPort.Open();
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex);
                            }
                        })
                         {
                             IsBackground = true
                         };
                thread.Start();
                // Waits up to 10 seconds for Open to return; if it does, the method is done,
                // whether Open succeeded or its exception was logged inside the thread.
                if (thread.Join(10000))
                    return;

                // Reached only when the wait timed out; the opening thread is a background thread,
                // so one stuck in Open does not keep the process alive.
                try
                {
                    // прерываем поток открытия порта в случае невозможности его открыть
                    thread.Abort();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    // возможно прервать не получилось
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // возможно открыть не получилось
            }
        }

        /// <summary>
        /// Returns null when not connected, or when the write throws, after first closing the port;
        /// otherwise returns the reply buffer.
        /// </summary>
        public byte[] ExecuteCommand(PortControllerRequestBase requestCommand)
        {
            if (!IsConnected)
                return null;

            // очищаем буфер приемника
            if (_comPort.BytesToRead != 0)
                _comPort.ReadExisting();

            if (RequestTimeOut > 0)
                Thread.Sleep(RequestTimeOut);

            var dataPacket = requestCommand.Data;
            // Sized for a successful reply; it is replaced with a shorter array if the reply turns
            // out to be an error.
            var receiveBuffer = new byte[requestCommand.SuccessResponseSize];
            try
            {
                _comPort.Write(dataPacket, 0, dataPacket.Length);
            }
            catch (Exception)
            {
                // возможно порт был закрыт, поэтому закрываем его и возвращаем null
                CloseComPort();
                return null;
            }

            var strBuild = new StringBuilder();
            foreach (var b in dataPacket)
                strBuild.Append(" " + b);
            logger.Debug("Request:" + strBuild);

            var curPos = 0;
            try
            {
                do
                {
                    // With nothing buffered, one byte is requested, so Read blocks until data
                    // arrives or ReadTimeout passes and throws.
                    var toRead = _comPort.BytesToRead;
                    if (toRead <= 0)
                        toRead = 1;
                    logger.Debug("Кол-во байт к прочтению: " + toRead);

                    // Only what the buffer has room for is read; the rest is cleared before the
                    // next request.
                    if (toRead + curPos > receiveBuffer.Length)
                        toRead = receiveBuffer.Length - curPos;
                    _comPort.Read(receiveBuffer, curPos, toRead);
                    curPos += toRead;

                    logger.Debug("Байт прочитано: " + curPos);

                    strBuild.Clear();
                    foreach (var b in receiveBuffer)
                        strBuild.Append(" " + b);
                    logger.Debug("Ответ: " + strBuild);

                    // если пришло меньше ожидаемого, но может быть это ошибка - проверка по длине
                    if (curPos >= receiveBuffer.Length)
                        break;

                    // если это ошибка или не известная команда
                    if (requestCommand.IsResponseError(receiveBuffer))
                    {
                        // выделяем массив размером с ошибку и
                        // заполняем его данными
                        var errResponse = new byte[requestCommand.ErrorResponseSize];
                        // Example: with SuccessResponseSize 8 and ErrorResponseSize 3, once three
                        // bytes are in and IsResponseError returns true, the buffer becomes those
                        // three bytes, curPos 3 is no longer below 3, and the loop ends returning
                        // the error reply.
                        Array.Copy(receiveBuffer, errResponse, errResponse.Length);
                        receiveBuffer = errResponse;

                        foreach (var b in receiveBuffer)
                            strBuild.Append(" " + b);
                        logger.Debug("Error response: " + strBuild);
                    }
                } while (curPos < receiveBuffer.Length);
                logger.Debug("Ожидаемое количество байт принято");
            }
            catch (Exception ex)
            {
                // Read failures, timeouts included, are logged at debug level only, and the partly
                // filled buffer is still returned.
                logger.Debug(ex);
            }
            return receiveBuffer;
        }

        public void Close()
        {
            CloseComPort();
        }

        /// <summary>
        /// The body runs once: the flag is set in finally, so a second call returns at once, and
        /// any error from closing is swallowed.
        /// </summary>
        public void Dispose()
        {
            // проверка, что еще не был вызван Dispose.
            if (_isDisposed)
                return;

            // Освобождаем managed-ресурсы
            try
            {
                try
                {
                    CloseComPort();
                }
                catch
                {
                }
            }
            finally
            {
                _isDisposed = true;
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Closes the port if it is open, then disposes it, ignoring errors from either step;
        /// _comPort keeps pointing at that object, so IsConnected then reads its IsOpen.
        /// </summary>
        private void CloseComPort()
        {
            if (_comPort == null)
                return;

            try
            {
                if (_comPort.IsOpen)
                    _comPort.Close();
            }
            catch
            {
            }

            try
            {
                _comPort.Dispose();
            }
            catch
            {
            }
        }

        #region Get Filtered COM Port

        /// <summary>
        /// Enumerates Win32_PnPEntity instances through WMI and keeps only those whose ClassGuid,
        /// compared in upper case, matches the fixed GUID.
        /// </summary>
        public static List<ComPortInfo> GetFilteredComPort()
        {
            var retVal = new List<ComPortInfo>();

            using (var searcher = new ManagementClass("Win32_PnPEntity"))
            {
                foreach (var managementObject in searcher.GetInstances().Cast<ManagementObject>())
                {
                    var classGuid = managementObject.GetPropertyValue("ClassGuid");
                    if ((classGuid == null) || classGuid.ToString().ToUpper() != "{4D36E978-E325-11CE-BFC1-08002BE10318}")
                        continue;
                    var description = managementObject.GetPropertyValue("Caption").ToString();
                    // Registry.GetValue returns the empty-string default when the value is
                    // missing and null when the key is, so such a device gets an empty Name.
                    var port = Registry.GetValue(
                        @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Enum\" +
                        managementObject.GetPropertyValue("PnpDeviceID") + @"\Device Parameters", "PortName", "")
                                ?.ToString() ?? "";
                    // The caption is cut before " (COM", so "USB Serial Device (COM3)" becomes
                    // "USB Serial Device"; a caption that begins with that text is kept whole,
                    // because index zero is not greater than zero.
                    var endIndex = description.IndexOf(" (COM", StringComparison.Ordinal);
                    if (endIndex > 0)
                        // кидам "description" порта
                        description = description.Substring(0, endIndex);
                    // Devices whose port name contains "lpt" in any case are left out; the rest
                    // are added even when Name is empty.
                    if (!port.ToLowerInvariant().Contains("lpt"))
                        retVal.Add(new ComPortInfo(port, description));
                }
            }

            // Results are ordered with OrderByNatural on the Name property.
            return retVal.OrderByNatural("Name").ToList();
        }

        #endregion
    }
}
