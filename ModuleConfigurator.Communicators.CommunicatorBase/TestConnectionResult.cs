namespace ModuleConfigurator.Communicators.CommunicatorBase
{
    /// <summary>
    ///     Результат проверки подключения к контроллеру
    /// </summary>
    public class TestConnectionResult
    {
        /// <summary>
        /// The message is meant to explain a failed check and may be empty on success.
        /// </summary>
        public TestConnectionResult(bool testIsSuccess, string message)
        {
            TestErrorMessage = message;
            TestIsSuccess = testIsSuccess;
        }

        /// <summary>
        ///     Если проверка провалилась, то написать комментарий
        /// </summary>
        public string TestErrorMessage { get; }

        /// <summary>
        ///     Успешно ли проверка подключения
        /// </summary>
        public bool TestIsSuccess { get; }
    }
}
