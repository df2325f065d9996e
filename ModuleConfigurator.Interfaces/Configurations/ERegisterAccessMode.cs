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
        None,

        /// <summary>
        /// Written only with private (protected) access; not read with the group.
        /// </summary>
        PrivateWriteOnly,

        /// <summary>
        /// Written as a whole word: an odd-sized write is padded with a zero byte.
        /// </summary>
        WriteOneAndWriteZero
    }
}
