/*
 * Result of one request, reused across all its attempts: state, error text, raw request and reply
 * bytes, and ReadData, which the queue treats as read bytes when it is not null. A new instance
 * starts as IsSuccess, the enum's first value. ToString gives "Successful!" or the error message,
 * followed by the request and the response as hyphen-separated hex pairs on separate lines. The
 * queue joins these strings into a task's error text.
 */
using System.Text;

namespace ModuleConfigurator.Communicators.CommunicatorBase
{

  public class ParseResult
  {
    public enum EParseResultState
    {
      IsSuccess,
      IsErrorAndRequiredRepeat
    }

    public EParseResultState State { get; set; }

    public string ErrorMessage { get; set; }

    public byte[] RequestData { get; set; }

    public byte[] ResponseData { get; set; }

    public bool IsSuccess => State == EParseResultState.IsSuccess;

    public bool IsTestRequest { get; set; }

    public byte[] ReadData { get; set; }

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();

      switch (State)
      {
        case EParseResultState.IsSuccess:
          builder.Append("Successful!");
          break;
        case EParseResultState.IsErrorAndRequiredRepeat:
          builder.Append(ErrorMessage);
          break;
      }

      if (RequestData != null)
      {
        builder.AppendLine();
        builder.Append("   Request: " + System.BitConverter.ToString(RequestData));
      }

      if (ResponseData != null)
      {
        builder.AppendLine();
        builder.Append("   Response: " + System.BitConverter.ToString(ResponseData));
      }

      return builder.ToString();
    }


  }
}
