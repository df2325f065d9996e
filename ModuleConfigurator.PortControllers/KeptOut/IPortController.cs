/*
 * Defines the contract the serial and TCP controllers both follow: connect, exchange one request
 * for reply bytes, then close.
 */
using System;

namespace ModuleConfigurator.PortControllers
{
  public interface IPortController : IDisposable
  {
    int RequestTimeOut { get; set; }

    bool IsConnected { get; }

    void InitOrReconnect();

    byte[] ExecuteCommand(PortControllerRequestBase requestCommand);

    void Close();
  }
}
