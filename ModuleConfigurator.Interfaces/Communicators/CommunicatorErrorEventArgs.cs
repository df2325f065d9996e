/*
 * Event data that carries the error message text reported by a communicator.
 */
using System;

namespace ModuleConfigurator.Interfaces.Communicators
{
    public class CommunicatorErrorEventArgs : EventArgs
    {
        public CommunicatorErrorEventArgs(string errorMessage) => ErrorMessage = errorMessage;

        public string ErrorMessage { get; }
    }
}
