/*
 * Checks that a write reached the module by reading the parameter group back and listing the
 * parameters whose module value still differs from the current value. The command first starts the
 * read and clears the list. A background task then waits until ReadOrWriteNow is false, gathers
 * the mismatched parameters and refreshes the view through the UI dispatcher. The list has three
 * states: null while a check runs, empty when nothing differs, or the mismatches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;

namespace ModuleConfigurator.ViewModel
{
    public class WriteAndReadVerifierViewModel : ViewModelBase
    {
        private bool isOpen;

        public WriteAndReadVerifierViewModel(CommunicationViewModel communicationViewModel)
        {
            VerifyWriteAndReadCommand = new RelayCommand<string>(s =>
            {
                // A call from the toggle button does nothing unless the panel is already open.
                if (s == "ToggleButton" && !isOpen) return;
                communicationViewModel.ReadGroup(communicationViewModel.ConfigurationViewModel.ParameterGroupViewModel, true, false, true, false);
                // Null collapses both the table and the nothing-found message while the read runs.
                AllNotWriteParameters = null;
                UpdateView();
                Task.Factory.StartNew(() =>
                {
                    // Busy-waits on the flag and ends only when the read clears ReadOrWriteNow.
                    while (communicationViewModel.ReadOrWriteNow) { }

                    // Where is deferred, so the filter runs again each time Any or the binding
                    // enumerates it, reading the values at that moment.
                    AllNotWriteParameters = communicationViewModel.ConfigurationViewModel.ParameterGroupViewModel
                        .GetAllParameterViewModels(false)
                        .Where(x => x.Parameter.ModuleValueIsNotEqualCurrentValue);
                    UpdateView();
                });
            }, s => communicationViewModel.SelectedCommunicator != null && communicationViewModel.SelectedCommunicator.Communicator.IsConnected && !communicationViewModel.ReadOrWriteNow);
            ShowParameterCommand = new RelayCommand<ParameterViewModel>(p => p.ShowAccent());
            Close = new RelayCommand(() => IsOpen = false);
        }

        public IEnumerable<ParameterViewModel> AllNotWriteParameters { get; set; }

        public ICommand VerifyWriteAndReadCommand { get; }

        public ICommand ShowParameterCommand { get; }

        public ICommand Close { get; }

        public Visibility ParametersTableVisibility => AllNotWriteParameters != null && AllNotWriteParameters.Any() ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Shown only for a finished check that found nothing: not null, yet the table is
        /// collapsed.
        /// </summary>
        public Visibility NoFoundParametersVisibility => AllNotWriteParameters != null && ParametersTableVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                RaisePropertyChanged("IsOpen");
            }
        }

        /// <summary>
        /// Called from the background task, so the notifications are posted asynchronously to the
        /// visual controller's dispatcher thread.
        /// </summary>
        private void UpdateView()
        {
            Locator.VisualController.Dispatcher.BeginInvoke(new Action(() =>
            {
                RaisePropertyChanged("AllNotWriteParameters");
                RaisePropertyChanged("ParametersTableVisibility");
                RaisePropertyChanged("NoFoundParametersVisibility");
            }));
        }
    }
}
