/*
 * Tracks one report run: the worker reports progress and a final outcome through the internal
 * setters, and each setter raises StateChanged. The event is posted to the SynchronizationContext
 * captured at construction, or invoked directly when there is none. Cancel only sets a flag that
 * the worker polls through IsCancelRequested.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ModuleConfigurator.Interfaces;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider.ReportGenerator
{
    /// <summary>
    /// State of one report run. StateChanged is raised on the context that started the run (the
    /// UI thread in the program), or on the worker when there is none.
    /// </summary>
    internal class ReportGenerateState : IReportGenerateState
    {
        private readonly string fileName;
        /// <summary>
        /// Captured in the constructor, so the object must be created on the thread whose context
        /// should receive StateChanged.
        /// </summary>
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        /// <summary>
        /// volatile because Cancel may run on another thread than the one reading the flag.
        /// </summary>
        private volatile bool cancelRequested;
        /// <summary>
        /// Null while running, so IsCanceled, IsError and IsSuccess all stay false until a setter
        /// fixes the outcome.
        /// </summary>
        private EReportGeneratingState? result;

        public ReportGenerateState(string fileName)
        {
            this.fileName = fileName;
        }

        public int PercentageProgress { get; private set; }
        public bool IsCanceled => result == EReportGeneratingState.Cancel;
        public bool IsError => result == EReportGeneratingState.Error;
        public string ErrorMessage { get; private set; }
        public bool IsSuccess => result == EReportGeneratingState.Success;

        internal bool IsCancelRequested => cancelRequested;

        public event Action<IReportGenerateState> StateChanged;

        public void Cancel()
        {
            cancelRequested = true;
        }

        /// <summary>
        /// Opens the PDF with the program the system has for it.
        /// </summary>
        public void ShowResult()
        {
            Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
        }

        internal void SetProgress(int percentage)
        {
            PercentageProgress = percentage;
            RaiseStateChanged();
        }

        internal void SetCanceled()
        {
            result = EReportGeneratingState.Cancel;
            RaiseStateChanged();
        }

        internal void SetError(string message)
        {
            ErrorMessage = message;
            result = EReportGeneratingState.Error;
            RaiseStateChanged();
        }

        internal void SetSuccess()
        {
            // Forced to 100 so success reports full progress, whatever the worker last set.
            PercentageProgress = 100;
            result = EReportGeneratingState.Success;
            RaiseStateChanged();
        }

        private void RaiseStateChanged()
        {
            // Posted handlers run after the setter returns and read the state as it is then, not
            // as it was at the call.
            if (context != null)
                context.Post(x => StateChanged?.Invoke(this), null);
            else
                StateChanged?.Invoke(this);
        }
    }
}
