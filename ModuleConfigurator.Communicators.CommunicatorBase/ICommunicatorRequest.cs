namespace ModuleConfigurator.Communicators.CommunicatorBase
{
    /// <summary>
    /// One packet ready to send; IsTestRequest marks link checks in the log events.
    /// </summary>
    public interface ICommunicatorRequest
    {
        /// <summary>
        ///     Данные для отправки
        /// </summary>
        byte[] Data { get; }

        /// <summary>
        ///     Отправляется ли команда для проверки подключения
        /// </summary>
        bool IsTestRequest { get; }
    }
}
