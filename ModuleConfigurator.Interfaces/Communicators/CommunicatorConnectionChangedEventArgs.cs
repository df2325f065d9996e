/*
 * Event data that tells listeners whether a communicator is now connected.
 */
using System;

namespace ModuleConfigurator.Interfaces.Communicators
{
    public class CommunicatorConnectionChangedEventArgs : EventArgs
    {
        public CommunicatorConnectionChangedEventArgs(bool isConnected) => IsConnected = isConnected;

        public bool IsConnected { get; }
    }
}
