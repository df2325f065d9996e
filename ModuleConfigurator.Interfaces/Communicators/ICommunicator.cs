/*
 * Contract for a device link. It can connect and disconnect, and it reads and writes sets of
 * registers in two ways. The Begin calls take a priority and return a CommunicatorRequestCallback
 * that tracks progress. Read and Write are plain calls that return nothing. The events report
 * connection changes, state messages, errors and each raw request and response exchange.
 */
using System;
using System.Collections.Generic;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Interfaces.Communicators
{
    public interface ICommunicator : IDisposable
    {
        event EventHandler<CommunicatorConnectionChangedEventArgs> ConnectionChanged;

        event EventHandler<CommunicatorStateChangedEventArgs> StateMessageChanged;

        event EventHandler<CommunicatorErrorEventArgs> ErrorEvent;

        event EventHandler<CommunicationStateEventArgs> CommunicationStateEvent;

        string Name { get; }

        bool IsConnected { get; }

        string StateMessage { get; }

        void BeginConnect(Action connectionFinishedCallback);

        void Disconnect();

        /// <summary>
        /// The optional action takes the same CommunicatorRequestCallback type that the method
        /// returns.
        /// </summary>
        CommunicatorRequestCallback BeginRead(IEnumerable<IRegister> registers,
            ECommunicatorRequestPriority priority, Action<CommunicatorRequestCallback> readCallbackAction = null);

        CommunicatorRequestCallback BeginWrite(IEnumerable<IRegister> registers,
            ECommunicatorRequestPriority priority, bool isCommand = false, Action<CommunicatorRequestCallback> writeStateChanged = null);

        void Read(IEnumerable<IRegister> registers);

        void Write(IEnumerable<IRegister> registers, bool isCommand = false);
    }
}
