namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// Этот интерфейс описывает версию протокола, версию/номер прошивки устройства.
    /// </summary>
    public interface IVersion
    {
        /// <summary>
        /// Отображаемый заголовок версии.
        /// </summary>
        /// <remarks>Нужно для упрощения жизни клиентов библиотеки.</remarks>
        string Title { get; }

        /// <summary>
        /// Версия в цифровом представлении.
        /// </summary>
        double Version { get; }
    }
}
