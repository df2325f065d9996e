/*
 * Tracks one read or write request while it runs: its type, state, progress, error text and the
 * register batches finished so far. A stopwatch starts in the constructor and stops when State is
 * set to either completed outcome, so RequestRuntime then stays at the total run time. The setters
 * of State, CurrentFinishedRegistersOperationsInfo and PercentageProgress each raise
 * PropertyChanged with null arguments. An observer learns only that something changed and must
 * reread the properties it needs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ModuleConfigurator.Interfaces.Communicators
{
    public class CommunicatorRequestCallback
    {
        private int percentageProgress;
        private RegistersOperationInfo registersStateInfo;
        private ECommunicatorRequestState state;
        private readonly Stopwatch stopwatch = new Stopwatch();

        public CommunicatorRequestCallback(ECommunicatorRequestType requestType)
        {
            RequestType = requestType;
            PercentageProgress = 0;
            state = ECommunicatorRequestState.InProcess;
            FinishedRegistersInfos = new List<RegistersOperationInfo>();
            stopwatch.Start();
        }

        public bool IsCancellationRequest { get; set; }

        public ECommunicatorRequestType RequestType { get; }

        public TimeSpan RequestRuntime => stopwatch.Elapsed;

        public ECommunicatorRequestState State
        {
            get => state;
            set
            {
                state = value;

                if (state == ECommunicatorRequestState.CompletedWithSuccess
                    || state == ECommunicatorRequestState.CompleteWithError)
                    stopwatch.Stop();

                OnPropertyChanged();
            }
        }

        public string ErrorMessage { get; set; }
        public List<RegistersOperationInfo> FinishedRegistersInfos { get; }

        public RegistersOperationInfo CurrentFinishedRegistersOperationsInfo
        {
            get => registersStateInfo;
            set
            {
                registersStateInfo = value;
                // Each assignment also appends the value to FinishedRegistersInfos, so that list
                // keeps every batch in assignment order, including repeats.
                FinishedRegistersInfos.Add(registersStateInfo);
                OnPropertyChanged();
            }
        }

        public int PercentageProgress
        {
            get => percentageProgress;
            set
            {
                // Clamps the value into 0..100. For example, 150 becomes 100, -5 becomes 0, and 42
                // stays 42.
                percentageProgress = value <= 100 ? (value >= 0 ? value : 0) : 100;
                OnPropertyChanged();
            }
        }

        public event EventHandler PropertyChanged;

        private void OnPropertyChanged() => PropertyChanged?.Invoke(this, null);
    }
}
