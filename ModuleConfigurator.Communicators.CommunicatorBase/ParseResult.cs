/*
 * Collects the outcome of one request, possibly over several attempts: the state set by the
 * response parser, the bytes sent and received, the bytes read and an error text. A new instance
 * starts as IsSuccess because that is the enum's first value, so a parser that never sets State
 * reports success. ToString builds the log line: a status line, then the request and response as
 * hyphen-separated hex when present.
 */
using System;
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

        /// <summary>
        ///     Сообщение об ошибке
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        ///     Отправленные данные
        /// </summary>
        public byte[] RequestData { get; set; }

        /// <summary>
        ///     Полученные данные
        /// </summary>
        public byte[] ResponseData { get; set; }

        /// <summary>
        ///     Является ли запрос проверкой подключения
        /// </summary>
        public bool IsTestRequest { get; set; }

        /// <summary>
        /// Payload taken from a read reply. When it is null, the queue loop copies no data and
        /// instead commits the register's own content once all its parts have succeeded.
        /// </summary>
        public byte[] ReadData { get; set; }

        /// <summary>
        ///     Состояние ответа
        /// </summary>
        public EParseResultState State { get; set; }

        /// <summary>
        ///     Удачный ответ
        /// </summary>
        public bool IsSuccess
        {
            get { return State == EParseResultState.IsSuccess; }
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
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
                builder.Append("   Request: " + BitConverter.ToString(RequestData));
            }

            if (ResponseData == null)
                return builder.ToString();
            
            builder.AppendLine();
            builder.Append("   Response: " + BitConverter.ToString(ResponseData));

            return builder.ToString();
        }
    }
}
