/*
 * Event data for one exchange with a device: the raw request and response bytes, whether it
 * succeeded, and whether it was a test request.
 */
using System;

namespace ModuleConfigurator.Interfaces.Communicators
{
    public class CommunicationStateEventArgs : EventArgs
    {
        public CommunicationStateEventArgs(byte[] request, byte[] response, bool isSuccess, bool isTestRequest)
        {
            Request = request;
            Response = response;
            IsSuccess = isSuccess;
            IsTestRequest = isTestRequest;
        }
        public byte[] Request { get; }
        public byte[] Response { get; }
        public bool IsSuccess { get; }
        public bool IsTestRequest { get; }
    }
}
