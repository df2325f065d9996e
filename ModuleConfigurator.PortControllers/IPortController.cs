/*
 * Contract for a connection that can be reopened, sends one request, returns its reply bytes, and
 * closes.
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
