/*
 * Drives a dialog where the user ticks report groups of a module layout and generates a report
 * into the given file. The constructor wraps each report group in a checkable item and builds the
 * commands. Generate starts the generator and follows its state object through the StateChanged
 * event. That handler hides progress on cancel, closes and reports failure, shows the result and
 * closes on success, and otherwise updates the progress value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.XmlModuleConfigurationsProvider.ReportGenerator;

namespace ModuleConfigurator.ViewModel
{
    public class ReportDialogViewModel : ViewModelBase, IDialogView
    {
        /// <summary>
        /// Non-null while a generation runs: this disables Generate and enables Cancel. Only a
        /// cancel sets it back to null.
        /// </summary>
        private IReportGenerateState reportGenerateState;

        public ReportDialogViewModel(IModuleLayout config, string fileName)
        {
            if (config == null) { throw new ArgumentNullException("config"); }

            ProgressVisibility = Visibility.Collapsed;
            // Generate can run only when no generation is pending and at least one group item is
            // checked.
            GenerateCommand = new RelayCommand(() =>
                                               {
                                                   IReportGenerator reportGenerator = new ReportGenerator(fileName);
                                                   ProgressVisibility = Visibility.Visible;
                                                   RaisePropertyChanged("ProgressVisibility");
                                                   // Only checked groups are passed, in the same order
                                                   // as GroupItems.
                                                   reportGenerateState = reportGenerator.Generate(config,
                                                                                                  GroupItems
                                                                                                      .FindAll(
                                                                                                          x => x.IsChecked)
                                                                                                      .Select(
                                                                                                          x =>
                                                                                                          x.Group));
                                                   reportGenerateState.StateChanged += ReportGenerateState_StateChanged;
                                                   // Handling the state once directly covers a state
                                                   // that has already progressed or finished before the
                                                   // subscription was made.
                                                   ReportGenerateState_StateChanged(reportGenerateState);
                                               },
                                               () => reportGenerateState == null &&
                                                     GroupItems.Find(x => x.IsChecked) != null);
            CancelCommand = new RelayCommand(() => reportGenerateState.Cancel(), () => reportGenerateState != null);
            CheckAllCommand = new RelayCommand(() => GroupItems.ForEach(x => x.IsChecked = true));
            UnCheckAllCommand = new RelayCommand(() => GroupItems.ForEach(x => x.IsChecked = false));
            // Raises Closed so the owning view can close the dialog.
            CloseCommand = new RelayCommand(() => Closed());


            // The command lambdas read GroupItems only when executed or queried, so filling it
            // after creating them still works.
            GroupItems = new List<ReportGroupItem>();

            foreach (IParameterGroup group in config.ReportGroups)
            {
                GroupItems.Add(new ReportGroupItem(group));
            }
        }

        public List<ReportGroupItem> GroupItems { get; private set; }

        /// <summary>
        /// Plain setters raise no notification, so the view sees changes only through the explicit
        /// RaisePropertyChanged calls.
        /// </summary>
        public Visibility ProgressVisibility { get; set; }

        public double ProgressValue { get; set; }

        public string ErrorMessage { get; set; }

        public event Action Closed;

        public ICommand CloseCommand { get; private set; }

        public ICommand CheckAllCommand { get; set; }

        public ICommand UnCheckAllCommand { get; set; }

        public ICommand CancelCommand { get; private set; }

        public ICommand GenerateCommand { get; set; }

        /// <summary>
        /// Cancel is tested first, so a canceled state is never handled as an error or success. On
        /// error the dialog closes before the message box appears.
        /// </summary>
        private void ReportGenerateState_StateChanged(IReportGenerateState state)
        {
            if (state.IsCanceled)
            {
                reportGenerateState = null;
                ProgressVisibility = Visibility.Collapsed;
                RaisePropertyChanged("ProgressVisibility");
                return;
            }
            if (state.IsError)
            {
                Closed();
                Locator.VisualController.ShowMessageBox(state.ErrorMessage, MessageBoxButton.OK,
                                                        MessageBoxIcon.Error, null);
                return;
            }
            if (state.IsSuccess)
            {
                state.ShowResult();
                Closed();
                return;
            }

            // Reached only while the run is neither canceled, failed nor finished.
            ProgressValue = state.PercentageProgress;
            RaisePropertyChanged("ProgressValue");
        }
    }
}
