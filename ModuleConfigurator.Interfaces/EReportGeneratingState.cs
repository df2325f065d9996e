namespace ModuleConfigurator.Interfaces
{
    /// <summary>
    /// Результат операции по генерации отчета.
    /// </summary>
    public enum EReportGeneratingState
    {
        /// <summary>
        /// Успех.
        /// </summary>
        Success,

        /// <summary>
        /// Произошла ошибка.
        /// </summary>
        Error,

        /// <summary>
        /// Операция была отменена.
        /// </summary>
        Cancel
    }
}
