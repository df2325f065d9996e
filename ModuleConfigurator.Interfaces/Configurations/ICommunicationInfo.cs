namespace ModuleConfigurator.Interfaces.Configurations
{
    public interface ICommunicationInfo
    {
        /// <summary>
        /// Название описываемого протокола коммуникации.
        /// </summary>
        string CommunicatorName { get; }

        /// <summary>
        /// Protocol-specific settings text, which is interpreted by the named communicator.
        /// </summary>
        string Settings { get; }
    }
}
