/*
 * Checks that the values written to the module match the values read back.
 * VerifyWriteAndReadCommand starts a read of the whole parameter group and clears the last result.
 * A background task then waits for communication to finish and collects the parameters whose
 * module value differs from the current value. UpdateView raises the change notifications on the
 * UI dispatcher, because the task that sets the result runs off the UI thread.
 */
namespace ModuleConfigurator.ViewModel
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Common.MVVM;

    #endregion

    public class WriteAndReadVerifierViewModel : ViewModelBase
    {
        private bool isOpen;

        public WriteAndReadVerifierViewModel(CommunicationViewModel communicationViewModel)
        {
            // The command can run only while a communicator is selected and connected and no read
            // or write is in progress.
            VerifyWriteAndReadCommand = new RelayCommand<string>(s =>
            {
                // A call from the toggle button runs the check only while the view is open.
                if (s == "ToggleButton" && !isOpen)
                {
                    return;
                }

                communicationViewModel.ReadGroup(communicationViewModel.ConfigurationViewModel.ParameterGroupViewModel, true, false, true, false);
                // Null means the check is in progress, so both visibility properties stay
                // collapsed until the task sets a result.
                AllNotWriteParameters = null;
                UpdateView();

                Task.Factory.StartNew(
                    () =>
                    {
                        // Spins on a thread-pool thread until the read finishes, which keeps the
                        // UI thread free.
                        while (communicationViewModel.ReadOrWriteNow)
                        {
                            // Wait
                        }

                        // The Where query is deferred. It is evaluated whenever the view
                        // enumerates AllNotWriteParameters, not once here.
                        AllNotWriteParameters = communicationViewModel.ConfigurationViewModel.ParameterGroupViewModel
                            .GetAllParameterViewModels(
                                false)
                            .Where(x => x.Parameter.ModuleValueIsNotEqualCurrentValue);
                        UpdateView();
                    });
            }, s => communicationViewModel.SelectedCommunicator != null && communicationViewModel.SelectedCommunicator.Communicator.IsConnected &&
                    !communicationViewModel.ReadOrWriteNow);
            {
                ShowParameterCommand = new RelayCommand<ParameterViewModel>(p => { p.ShowAccent(); });
                Close = new RelayCommand(() => { IsOpen = false; });
            }
        }

        public IEnumerable<ParameterViewModel> AllNotWriteParameters { get; set; }

        public ICommand VerifyWriteAndReadCommand { get; }
        public ICommand ShowParameterCommand { get; }
        public ICommand Close { get; }

        public Visibility ParametersTableVisibility
        {
            get
            {
                return AllNotWriteParameters != null && AllNotWriteParameters.Any()
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shown only after a finished check found no mismatches. It stays collapsed while the
        /// result is still null.
        /// </summary>
        public Visibility NoFoundParametersVisibility =>
            AllNotWriteParameters != null && ParametersTableVisibility == Visibility.Collapsed
                ? Visibility.Visible
                : Visibility.Collapsed;

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                RaisePropertyChanged(nameof(IsOpen));
            }
        }

        private void UpdateView()
        {
            // BeginInvoke queues the notifications on the UI dispatcher without waiting for them.
            Locator.VisualController.Dispatcher.BeginInvoke(new Action(() =>
            {
                RaisePropertyChanged(nameof(AllNotWriteParameters));
                RaisePropertyChanged(nameof(ParametersTableVisibility));
                RaisePropertyChanged(nameof(NoFoundParametersVisibility));
            }));
        }
    }
}
