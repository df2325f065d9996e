/*
 * Drives a report-generation dialog. The constructor builds one checkable item per report group of
 * the given layout and wires the dialog commands. Generating passes the checked groups to a report
 * generator, subscribes to the returned state object and handles its current state at once. Each
 * state change does one of four things: on cancel it resets the dialog, on error it closes the
 * dialog and shows the message, on success it shows the result and closes, and otherwise it
 * updates progress. The held state object also acts as a busy flag for the generate and cancel
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;

using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.XmlModuleConfigurationsProvider.ReportGenerator;

namespace ModuleConfigurator.ViewModel
{
	public class ReportDialogViewModel : ViewModelBase, IDialogView
	{
        public event Action Closed;

        public List<ReportGroupItem> GroupItems { get; }
        public Visibility ProgressVisibility { get; set; }
        public double ProgressValue { get; set; }
        public string ErrorMessage { get; set; }

        public System.Windows.Input.ICommand CloseCommand { get; }
        public System.Windows.Input.ICommand CheckAllCommand { get; set; }
        public System.Windows.Input.ICommand UnCheckAllCommand { get; set; }
        public System.Windows.Input.ICommand CancelCommand { get; }
        public System.Windows.Input.ICommand GenerateCommand { get; set; }

        /// <summary>
        /// Null while idle. It is cleared only on cancel, so generate stays disabled after an error
        /// or success.
        /// </summary>
        IReportGenerateState reportGenerateState;

        public ReportDialogViewModel(IModuleLayout config, string fileName)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));

            ProgressVisibility = Visibility.Collapsed;
            GenerateCommand = new RelayCommand(() =>
            {
                IReportGenerator reportGenerator = new ReportGenerator(fileName);
                ProgressVisibility = Visibility.Visible;
                RaisePropertyChanged("ProgressVisibility");
                // Only checked groups are passed, in list order. The can-execute check ensures
                // there is at least one.
                reportGenerateState = reportGenerator.Generate(config, GroupItems.FindAll(x => x.IsChecked).Select(x => x.Group));
                reportGenerateState.StateChanged += ReportGenerateState_StateChanged;
                // Called directly so that a state reached before the subscription is still
                // handled.
                ReportGenerateState_StateChanged(reportGenerateState);
            },
                    () => reportGenerateState == null && (GroupItems.Find(x => x.IsChecked) != null));

            CancelCommand =  new RelayCommand(() => reportGenerateState.Cancel(), () =>  reportGenerateState != null);
            CheckAllCommand = new RelayCommand(() => GroupItems.ForEach(x => x.IsChecked = true));
            UnCheckAllCommand = new RelayCommand(() => GroupItems.ForEach(x => x.IsChecked = false));
            CloseCommand = new RelayCommand(() => Closed());

            // The command lambdas read GroupItems through this instance, so they see the list
            // assigned here.
            GroupItems = new List<ReportGroupItem>();

            foreach (var g in config.ReportGroups)
                GroupItems.Add(new ReportGroupItem(g));
        }

        void ReportGenerateState_StateChanged(IReportGenerateState state)
        {
            if (state.IsCanceled)
            {
                reportGenerateState = null;
                ProgressVisibility = Visibility.Collapsed;
                RaisePropertyChanged("ProgressVisibility");
            }
            else if (state.IsError)
            {
                Closed();
                Locator.VisualController.ShowMessageBox(state.ErrorMessage, MessageBoxButton.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            else if (state.IsSuccess)
            {
                state.ShowResult();
                Closed();
            }
            else
            {
                // The state is neither canceled, failed nor finished, so only the progress display
                // changes.
                ProgressValue = state.PercentageProgress;
                RaisePropertyChanged("ProgressValue");
            }
        }
    }
}
