namespace ModuleConfigurator.Interfaces.Communicators
{
    public enum ECommunicatorRequestState
    {
        /// <summary>
        /// This is the initial state. CompletedWithSuccess and CompleteWithError stop the request
        /// stopwatch.
        /// </summary>
        InProcess,
        CompletedWithSuccess,
        CompleteWithError,
        Canceled,
        /// <summary>
        /// Finished with data, but with remarks.
        /// </summary>
        Warning
    }
}
