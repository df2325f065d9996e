/*
 * Talks to a device over a serial port. InitOrReconnect opens the port, ExecuteCommand writes a
 * request and reads a fixed-length reply into a buffer, and Close or Dispose release the port. The
 * comPort field is the shared state: every reconnect closes and replaces it, and a failed write
 * closes it. So callers check IsConnected and call InitOrReconnect again before the next command.
 * Two static helpers list ports, one from SerialPort.GetPortNames and one from Windows
 * device-management data plus registry lookups.
 */
using NLog;
using System;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using ModuleConfigurator.CommonLibrary;
namespace ModuleConfigurator.PortControllers
{
  public class SerialPortController : IPortController, IDisposable
  {
    /// <summary>
    /// When null, InitOrReconnect derives the read timeout from PortSpeed instead.
    /// </summary>
    private readonly int? portReadTimeOut;
    private readonly int portWriteTimeOut;
    private SerialPort comPort;
    private bool isDisposed = false;
    private readonly Logger log = LogManager.GetCurrentClassLogger();
    public SerialPortController(string portName, int portSpeed, int portWriteTimeOut, int? portReadTimeOut = null)
    {
      PortName = portName;
      PortSpeed = portSpeed;
      this.portReadTimeOut = portReadTimeOut;
      this.portWriteTimeOut = portWriteTimeOut;
    }

    public string PortName { get; set; }

    public int PortSpeed { get; set; }

    /// <summary>
    /// In milliseconds; when positive, ExecuteCommand sleeps this long before each write.
    /// </summary>
    public int RequestTimeOut { get; set; }

    /// <summary>
    /// An exception from IsOpen is logged and counted as not connected.
    /// </summary>
    public bool IsConnected
    {
      get
      {
        if (this.comPort == null)
          return false;
        bool isOpen = false;
        try
        {
          isOpen = this.comPort.IsOpen;
        }
        catch (Exception ex)
        {
          this.log.Error(ex);
        }
        return isOpen;
      }
    }

    public void InitOrReconnect()
    {
      this.CloseComPort();
      // With no port chosen there is nothing to open; IsConnected stays false.
      if (string.IsNullOrEmpty(this.PortName))
        return;
      this.comPort = new SerialPort()
      {
        WriteTimeout = this.portWriteTimeOut,
        PortName = this.PortName,
        BaudRate = this.PortSpeed,
        WriteBufferSize = 4096
      };
      if (this.portReadTimeOut.HasValue)
      {
        this.comPort.ReadTimeout = this.portReadTimeOut.Value;
      }
      else
      {
        // Worked example: at 9600 baud, 80000.0 / 9600 = 8.33, the ceiling is 9, and the timeout
        // is 10 ms; at 115200 baud, 0.69 rounds up to 1, giving 2 ms.
        this.comPort.ReadTimeout = 1 + (int) Math.Ceiling(80000.0 / this.PortSpeed);
      }
      try
      {
        // Open runs on a background thread so a hanging open blocks the caller for at most 10
        // seconds. An open failure is only logged and leaves IsConnected false.
        Thread thread = new Thread(() =>
        {
          try
          {
            this.comPort.Open();
          }
          catch (Exception ex)
          {
            this.log.Error(ex);
          }
        }) { IsBackground = true };
        thread.Start();
        // Join returns true once Open has finished. On timeout the thread is aborted, and an
        // exception from Abort, such as on runtimes that do not support it, is logged.
        if (thread.Join(10000))
          return;
        try
        {
          thread.Abort();
        }
        catch (Exception ex)
        {
          this.log.Error(ex);
        }
      }
      catch (Exception ex)
      {
        this.log.Error(ex);
      }
    }

    /// <summary>
    /// Returns null when the port is not open or the write fails. Otherwise it returns a buffer of
    /// SuccessResponseSize bytes, or ErrorResponseSize bytes if IsResponseError matched. On a read
    /// timeout it returns the buffer as filled so far, with unread bytes left at zero.
    /// </summary>
    public byte[] ExecuteCommand(PortControllerRequestBase requestCommand)
    {
      if (!this.IsConnected)
        return null;
      // Stale bytes from an earlier reply are thrown away so they are not taken as the start of
      // this one.
      if (this.comPort.BytesToRead != 0)
        this.comPort.ReadExisting();
      if (this.RequestTimeOut > 0)
        Thread.Sleep(this.RequestTimeOut);
      byte[] data = requestCommand.Data;
      byte[] receiveBuffer = new byte[requestCommand.SuccessResponseSize];
      try
      {
        this.comPort.Write(data, 0, data.Length);
      }
      catch
      {
        // The port is closed, so IsConnected turns false until InitOrReconnect runs again.
        this.CloseComPort();
        return null;
      }
      StringBuilder requestBuilder = new StringBuilder();
      foreach (byte b in data)
        requestBuilder.Append(" " + b);
      this.log.Debug("Request:" + requestBuilder);
      int curPos = 0;
      try
      {
        while (true)
        {
          int length = this.comPort.BytesToRead;
          // With nothing waiting, one byte is requested, so Read blocks until data arrives or
          // ReadTimeout throws, which ends the loop through the catch below.
          if (length <= 0)
            length = 1;
          this.log.Debug("Кол-во байт к прочтению: " + length);
          // Only what the reply buffer has room for is read; the rest is cleared before the next
          // request.
          if (length + curPos > receiveBuffer.Length)
            length = receiveBuffer.Length - curPos;
          this.comPort.Read(receiveBuffer, curPos, length);
          curPos += length;
          this.log.Debug("Байт прочитано: " + curPos);
          StringBuilder responseBuilder = new StringBuilder();
          foreach (byte b in receiveBuffer)
            responseBuilder.Append(" " + b);
          this.log.Debug("Ответ: " + responseBuilder);
          if (curPos >= receiveBuffer.Length)
          {
            this.log.Debug("Ожидаемое количество байт принято");
            break;
          }
          // Each pass checks the bytes read so far. Worked example with success size 10 and error
          // size 4: after 4 bytes an error is detected and the buffer shrinks to 4. The next pass
          // caps length at 0, curPos 4 reaches the length, and the loop breaks.
          if (requestCommand.IsResponseError(receiveBuffer))
          {
            byte[] errResponse = new byte[requestCommand.ErrorResponseSize];
            Array.Copy(receiveBuffer, errResponse, errResponse.Length);
            receiveBuffer = errResponse;
            StringBuilder errorResponseBuilder = new StringBuilder();
            foreach (byte b in receiveBuffer)
              errorResponseBuilder.Append(" " + b);
            this.log.Debug("Error response: " + errorResponseBuilder);
          }
        }
      }
      catch (Exception ex)
      {
        // Read timeouts land here; they are logged at Debug level and the partial buffer is still
        // returned.
        this.log.Debug(ex);
      }
      return receiveBuffer;
    }

    public void Close()
    {
      this.CloseComPort();
    }

    /// <summary>
    /// Safe to call more than once; errors while closing are swallowed so disposal always
    /// completes.
    /// </summary>
    public void Dispose()
    {
      if (this.isDisposed)
        return;
      try
      {
        try
        {
          this.CloseComPort();
        }
        catch
        {
        }
      }
      finally
      {
        this.isDisposed = true;
        GC.SuppressFinalize(this);
      }
    }

    /// <summary>
    /// Close and Dispose are guarded separately so a failing Close still lets Dispose run. The
    /// field keeps the disposed object until InitOrReconnect replaces it.
    /// </summary>
    private void CloseComPort()
    {
      if (this.comPort == null)
        return;
      try
      {
        if (this.comPort.IsOpen)
          this.comPort.Close();
      }
      catch
      {
      }
      try
      {
        this.comPort.Dispose();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Normalises names in place. For a name starting with "COM" in any case, it keeps those three
    /// letters plus every later digit, so "COM12x" becomes "COM12". Other names become empty
    /// strings, and a name shorter than three characters makes Substring throw.
    /// </summary>
    public static string[] GetFilteredComPortNames()
    {
      string[] portNames = SerialPort.GetPortNames();
      StringBuilder stringBuilder = new StringBuilder();
      for (int index1 = 0; index1 < portNames.Length; ++index1)
      {
        if (string.Compare(portNames[index1].Substring(0, 3), "COM", StringComparison.OrdinalIgnoreCase) == 0)
        {
          stringBuilder.Append(portNames[index1].Substring(0, 3));
          for (int index2 = 3; index2 < portNames[index1].Length; ++index2)
          {
            if (char.IsDigit(portNames[index1][index2]))
              stringBuilder.Append(portNames[index1][index2]);
          }
        }
        portNames[index1] = stringBuilder.ToString();
        stringBuilder.Remove(0, stringBuilder.Length);
      }
      return portNames;
    }

    /// <summary>
    /// Lists Plug and Play devices through WMI and keeps those whose ClassGuid matches the fixed
    /// GUID, compared in upper case. Each one's port name comes from the registry and its
    /// description from Caption.
    /// </summary>
    public static System.Collections.Generic.List<ComPortInfo> GetFilteredComPort()
    {
      System.Collections.Generic.List<ComPortInfo> source = new System.Collections.Generic.List<ComPortInfo>();
      using (ManagementClass managementClass = new ManagementClass("Win32_PnPEntity"))
      {
        foreach (ManagementObject managementObject in managementClass.GetInstances())
        {
          object classGuid = managementObject.GetPropertyValue("ClassGuid");
          if (classGuid != null && !(classGuid.ToString().ToUpper() != "{4D36E978-E325-11CE-BFC1-08002BE10318}"))
          {
            string description = managementObject.GetPropertyValue("Caption").ToString();
            string pnpDeviceId = managementObject.GetPropertyValue("PnpDeviceID").ToString();
            string registryKeyName = "HKEY_LOCAL_MACHINE\\System\\CurrentControlSet\\Enum\\" + pnpDeviceId + "\\Device Parameters";
            // The port name is read from the device's registry parameters; a missing value or key
            // gives an empty string.
            string portName = Microsoft.Win32.Registry.GetValue(registryKeyName, "PortName", "")?.ToString() ?? "";
            // Strips a trailing " (COM…)" from the caption, so "USB Serial Port (COM3)" becomes
            // "USB Serial Port". Requiring an index above 0 keeps a caption that starts with that
            // text whole.
            int endIndex = description.IndexOf(" (COM", StringComparison.Ordinal);
            if (endIndex > 0)
              description = description.Substring(0, endIndex);
            // Port names containing "lpt" in any case are skipped; an empty port name is still
            // added.
            if (!portName.ToLowerInvariant().Contains("lpt"))
              source.Add(new ComPortInfo(portName, description));
          }
        }
      }
      return LinqExtensions.OrderByNatural<ComPortInfo>(source, "Name").ToList();
    }
  }
}
