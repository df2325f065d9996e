namespace ModuleConfigurator.Interfaces
{
    /// <summary>
    /// Определяет тип информационного сообщения.
    /// </summary>
    public enum EInfoMessageType
    {
        /// <summary>
        /// Тип "Информация".
        /// </summary>
        Info,

        /// <summary>
        /// Тип "Предупреждение".
        /// </summary>
        Warning,
        /// <summary>
        /// Тип "Ошибка".
        /// </summary>
        Error
    }
}
