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
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private volatile bool cancelRequested;

        public ReportGenerateState(string fileName)
        {
            this.fileName = fileName;
        }

        public int PercentageProgress { get; private set; }
        public bool IsCanceled { get; private set; }
        public bool IsError { get; private set; }
        public string ErrorMessage { get; private set; }
        public bool IsSuccess { get; private set; }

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
            IsCanceled = true;
            RaiseStateChanged();
        }

        internal void SetError(string message)
        {
            ErrorMessage = message;
            IsError = true;
            RaiseStateChanged();
        }

        internal void SetSuccess()
        {
            PercentageProgress = 100;
            IsSuccess = true;
            RaiseStateChanged();
        }

        private void RaiseStateChanged()
        {
            if (context != null)
                context.Post(x => StateChanged?.Invoke(this), null);
            else
                StateChanged?.Invoke(this);
        }
    }
}
