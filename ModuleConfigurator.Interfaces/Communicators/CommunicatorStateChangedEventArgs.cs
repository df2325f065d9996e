/*
 * Event data that carries the new state message text of a communicator.
 */
using System;

namespace ModuleConfigurator.Interfaces.Communicators
{
    public class CommunicatorStateChangedEventArgs : EventArgs
    {
        public CommunicatorStateChangedEventArgs(string stateMessage) => StateMessage = stateMessage;

        public string StateMessage { get; }
    }
}
