/*
 * Describes one request: the bytes to send, the reply lengths for success and error, and a
 * subclass test for whether a reply read so far is an error.
 */
namespace ModuleConfigurator.PortControllers
{
  public abstract class PortControllerRequestBase
  {
    protected PortControllerRequestBase(byte[] data, int successResponseSize, int errorResponseSize)
    {
      this.Data = data;
      this.SuccessResponseSize = successResponseSize;
      this.ErrorResponseSize = errorResponseSize;
    }

    public byte[] Data { get; }

    public int SuccessResponseSize { get; }

    public int ErrorResponseSize { get; }

    public abstract bool IsResponseError(byte[] response);
  }
}
