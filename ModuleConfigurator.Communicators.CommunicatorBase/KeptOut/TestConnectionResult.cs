/*
 * Immutable pair of a connection test's success flag and its error message, both set once in the
 * constructor.
 */
namespace ModuleConfigurator.Communicators.CommunicatorBase
{
  public class TestConnectionResult
  {
    public TestConnectionResult(bool testIsSuccess, string message)
    {
      TestErrorMessage = message;
      TestIsSuccess = testIsSuccess;
    }

    public string TestErrorMessage { get; }

    public bool TestIsSuccess { get; }
  }
}
