/*
 * Describes one request: the bytes to send, the reply length expected on success and on error, and
 * a test that judges from the bytes received so far whether the reply is an error.
 */
namespace ModuleConfigurator.PortControllers
{
    public abstract class PortControllerRequestBase
    {
        protected PortControllerRequestBase(byte[] data, int successResponseSize, int errorResponseSize)
        {
            Data = data;
            SuccessResponseSize = successResponseSize;
            ErrorResponseSize = errorResponseSize;
        }

        public byte[] Data { get; private set; }

        public int SuccessResponseSize { get; private set; }

        public int ErrorResponseSize { get; private set; }

        public abstract bool IsResponseError(byte[] response);
    }
}
