using System;

namespace ModuleConfigurator.Interfaces
{
    /// <summary>
    /// Описывает состояние формирования отчета.
    /// </summary>
    public interface IReportGenerateState
    {
        /// <summary>
        /// Возвращает индикатор прогресса формирования отчета.
        /// </summary>
        int PercentageProgress { get; }

        /// <summary>
        /// Возвращает индикатор отмены операции формирования.
        /// </summary>
        bool IsCanceled { get; }

        /// <summary>
        /// Возвращает индикатор ошибки формирования отчета.
        /// </summary>
        bool IsError { get; }

        /// <summary>
        /// Возвращает сообщение описывающее ошибку формирования отчета.
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// Возвращает индикатор удачно завершенного формирования отчета.
        /// </summary>
        bool IsSuccess { get; }

        /// <summary>
        /// Метод отмены формирования отчета.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Метод, вызывающий отображение файла с результатом формирования отчета.
        /// </summary>
        void ShowResult();

        /// <summary>
        /// Событие срабатывает при изменении состояния операции.
        /// </summary>
        event Action<IReportGenerateState> StateChanged;
    }
}
