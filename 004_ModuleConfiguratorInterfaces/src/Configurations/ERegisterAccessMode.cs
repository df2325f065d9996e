namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// Обозначает тип доступа к регистру.
    /// По умолчанию - ReadWrite.
    /// </summary>
    public enum ERegisterAccessMode : byte
    {
        /// <summary>
        /// На чтение/запись.
        /// </summary>
        ReadWrite = 0,

        /// <summary>
        /// Только на чтение.
        /// </summary>
        ReadOnly,

        /// <summary>
        /// Только на запись.
        /// </summary>
        WriteOnly,

        /// <summary>
        /// Никакого доступа.
        /// </summary>
        None
    }
}
