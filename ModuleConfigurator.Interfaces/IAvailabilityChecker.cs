namespace ModuleConfigurator.Interfaces
{
    /// <summary>
    /// Устанавливает доступность данных относительно версии ПО модуля.
    /// </summary>
    public interface IAvailabilityChecker
    {
        /// <summary>
        /// Метод проверки совпадения ПО модуля относительно ограничения.
        /// </summary>
        /// <param name="version">Версия ПО модуля.</param>
        /// <returns><code>true</code> - данные доступны; <code>false</code> - иначе.</returns>
        bool Check(double version);
    }
}
