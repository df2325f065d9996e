namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// Какое-либо значение в диапазоне.
    /// </summary>
    /// <remarks>Нужно для указаний индикаторам границ.</remarks>
    public enum EValueAdmission : byte
    {
        /// <summary>
        /// Меньше минимума.
        /// </summary>
        Less = 0,

        /// <summary>
        /// Норма.
        /// </summary>
        Normal,

        /// <summary>
        /// Больше максимума.
        /// </summary>
        Greater
    }
}
