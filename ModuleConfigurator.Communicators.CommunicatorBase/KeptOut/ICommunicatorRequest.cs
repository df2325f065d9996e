/*
 * The raw bytes of one request, and whether it is a connection test.
 */
namespace ModuleConfigurator.Communicators.CommunicatorBase
{
  public interface ICommunicatorRequest
  {
    byte[] Data { get; }
    bool IsTestRequest { get; }
  }
}
