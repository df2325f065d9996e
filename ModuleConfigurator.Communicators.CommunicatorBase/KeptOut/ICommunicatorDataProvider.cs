/*
 * Contract for a transport that connects or reconnects, sends a request and returns the raw reply
 * bytes, and lists connection names.
 */
using System;

namespace ModuleConfigurator.Communicators.CommunicatorBase
{
  public interface ICommunicatorDataProvider : IDisposable
  {
    string Name { get; }
    string PortName { get; set; }
    bool IsConnected { get; }
    void InitOrReconnect();
    byte[] ExecuteCommand(ICommunicatorRequest requestCommand);
    string[] GetConnectionNames();
    void Close();
  }
}
