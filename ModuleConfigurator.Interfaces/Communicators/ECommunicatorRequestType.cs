/*
 * Kinds of communicator request: a read, a write or a command write.
 */
namespace ModuleConfigurator.Interfaces.Communicators
{
    public enum ECommunicatorRequestType
    {
        OnRead,
        OnWrite,
        OnWriteCommand
    }
}
