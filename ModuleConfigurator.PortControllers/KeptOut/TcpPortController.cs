/*
 * Sends requests to a device over an IPv4 TCP socket and reads fixed-length replies, using the
 * same connect, execute, close sequence as the serial controller. InitOrReconnect replaces the
 * socket field and connects it on a helper thread. ExecuteCommand needs that socket connected and
 * returns null otherwise, and a failed send closes the socket so the caller must reconnect.
 * Receiving keeps appending into one buffer until the expected length has arrived.
 */
using NLog;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModuleConfigurator.PortControllers
{
  public class TcpPortController : IPortController, IDisposable
  {
    /// <summary>
    /// When null, the socket keeps its default ReceiveTimeout of 0, so Receive can wait
    /// indefinitely.
    /// </summary>
    private readonly int? portReadTimeOut;
    private readonly int portWriteTimeOut;
    private bool isDisposed = false;
    private readonly Logger logger = LogManager.GetCurrentClassLogger();
    private Socket socket;

    public TcpPortController(string ipAddress, int ipPort, int portWriteTimeOut, int? portReadTimeOut = null)
    {
      IpAddress = ipAddress;
      IpPort = ipPort;
      this.portReadTimeOut = portReadTimeOut;
      this.portWriteTimeOut = portWriteTimeOut;
    }

    public string IpAddress { get; set; }
    public int IpPort { get; set; }
    /// <summary>
    /// In milliseconds; when positive, ExecuteCommand sleeps this long before each send.
    /// </summary>
    public int RequestTimeOut { get; set; }

    public bool IsConnected
    {
      get
      {
        if (this.socket == null)
          return false;
        bool isConnected = false;
        try
        {
          isConnected = this.socket.Connected;
        }
        catch (Exception ex)
        {
          this.logger.Error(ex);
        }
        return isConnected;
      }
    }

    public void InitOrReconnect()
    {
      this.CloseSocket();
      // IPAddress.Parse runs outside any try, so a malformed or null address throws to the caller
      // after the old socket is already closed.
      var endPoint = new IPEndPoint(IPAddress.Parse(this.IpAddress), this.IpPort);
      this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
      {
        SendTimeout = this.portWriteTimeOut
      };
      if (this.portReadTimeOut.HasValue)
      {
        this.socket.ReceiveTimeout = this.portReadTimeOut.Value;
      }

      try
      {
        // Connect runs on a background thread limited to 4 seconds. Connect failures are swallowed
        // silently and show only as IsConnected staying false.
        var thread = new Thread(() =>
        {
          try
          {
            this.socket.Connect(endPoint);
          }
          catch
          {
          }
        })
        { IsBackground = true };
        thread.Start();
        if (thread.Join(4000))
          return;
        try
        {
          // An exception from Abort, such as on runtimes that do not support it, is ignored.
          thread.Abort();
        }
        catch
        {
        }
      }
      catch (Exception ex)
      {
        this.logger.Error(ex);
      }
    }

    /// <summary>
    /// Returns null when not connected or when Send throws. Otherwise it returns the buffer,
    /// shortened to ErrorResponseSize if IsResponseError matched, and possibly only partly filled
    /// if Receive timed out or the peer closed.
    /// </summary>
    public byte[] ExecuteCommand(PortControllerRequestBase requestCommand)
    {
      byte[] response = null;
      if (this.IsConnected)
      {
        if (this.RequestTimeOut > 0)
        {
          Thread.Sleep(this.RequestTimeOut);
          this.logger.Trace(string.Format("request timeout {0} ms.", this.RequestTimeOut));
        }

        byte[] data = requestCommand.Data;
        response = new byte[requestCommand.SuccessResponseSize];

        this.logger.Trace("Request: " + BitConverter.ToString(data));
        this.logger.Trace(string.Format("Expected: {0} bytes", requestCommand.SuccessResponseSize));
        try
        {
          int sentSize = this.socket.Send(data);
          this.logger.Trace(string.Format("Sent {0} bytes", sentSize));
        }
        catch
        {
          this.CloseSocket();
          return null;
        }

        // A 20 ms pause after sending, before the first Receive.
        Thread.Sleep(20);
        try
        {
          int length;
          int receivedSize = 0;
          do
          {
            this.logger.Trace(string.Format("Available bytes is socket: {0}", this.socket.Available));
            // Each Receive appends after the bytes already received, so a reply split across
            // packets is put together.
            length = this.socket.Receive(response, receivedSize, response.Length - receivedSize, SocketFlags.None);
            receivedSize += length;
            this.logger.Trace(string.Format("Received {0} bytes", length));
            this.logger.Trace("Response: " + BitConverter.ToString(response));

            // A reply that is complete ends the loop at once; a zero-length Receive ends it too.
            if (receivedSize >= response.Length)
            {
              this.logger.Trace("Message accepted in full");
              break;
            }
            // An error reply is truncated to ErrorResponseSize and the loop keeps receiving until
            // that many bytes are in, a zero-length read or an exception.
            if (requestCommand.IsResponseError(response))
            {
              byte[] errResponse = new byte[requestCommand.ErrorResponseSize];
              Array.Copy(response, errResponse, errResponse.Length);
              response = errResponse;
              this.logger.Trace("Failed response: " + BitConverter.ToString(errResponse));
            }
          }
          while (length > 0 && receivedSize < response.Length);
        }
        catch (Exception ex)
        {
          // A receive timeout arrives here as an exception; it is logged and the partial buffer is
          // returned.
          this.logger.Error(ex);
        }
      }

      return response;
    }

    public void Close()
    {
      this.CloseSocket();
    }

    public void Dispose()
    {
      // Logged before the isDisposed check, so repeated calls still write this trace line.
      this.logger.Trace("Disposing 'TcpPortController' .....");
      if (this.isDisposed)
        return;
      try
      {
        try
        {
          this.CloseSocket();
        }
        catch (Exception ex)
        {
          this.logger.Error(ex);
        }
      }
      finally
      {
        this.isDisposed = true;
        GC.SuppressFinalize(this);
        this.logger.Trace("'TcpPortController' is disposed.");
      }
    }

    private void CloseSocket()
    {
      this.logger.Trace("Closing socket .....");
      if (this.socket == null)
        return;
      try
      {
        // Shutdown and Close happen only while the socket reports connected; Dispose below runs
        // either way. The field is not cleared.
        if (this.IsConnected)
        {
          this.socket.Shutdown(SocketShutdown.Both);
          this.logger.Trace("Socket is shutdown.");
          this.socket.Close();
          this.logger.Trace("Socket is closed.");
        }
      }
      catch (Exception ex)
      {
        this.logger.Error(ex);
      }

      try
      {
        this.logger.Trace("Socket disposing ....");
        this.socket.Dispose();
        this.logger.Trace("Socket is disposed.");
      }
      catch (Exception ex)
      {
        this.logger.Error(ex);
      }
    }
  }
}
