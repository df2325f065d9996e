/*
 * Drives one module scanner and shows what it finds. StartCommand clears the results and starts a
 * scan; the scanner reports ScanningState updates through ScanStateChanged. That callback tracks
 * progress, adds newly found modules to AvailableModules on the UI dispatcher, and resets Progress
 * to zero when the scan ends. Progress also serves as the idle flag: zero enables Start, while a
 * positive value with a stored state enables Stop. Setting Progress to zero or below drops the
 * stored state and asks WPF to requery command availability.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.ModuleScanner;

namespace ModuleConfigurator.ViewModel
{
    public class ScannerViewModel : ViewModelBase
    {
        private readonly IModuleLayoutsProvider configurationsProvider;

        private readonly Action<IModuleLayoutInfo, ICommunicationInfo> openConfig;
        private readonly IModuleScanner scanner;

        private bool formIsOpen;
        /// <summary>
        /// How many found modules are already shown; a larger FoundModules count in a new report
        /// means new arrivals.
        /// </summary>
        private int lastFoundModulesCount;

        private double progress;

        /// <summary>
        /// First state reported in the current scan, used by StopCommand to cancel; cleared
        /// whenever Progress falls to zero or below.
        /// </summary>
        private ScanningState scanningState;

        public Visibility ProgressVisibility { get; private set; } = Visibility.Visible;

        public ScannerViewModel(IModuleScanner _scanner, Action<IModuleLayoutInfo, ICommunicationInfo> _openConfig,
            IModuleLayoutsProvider _configurationsProvider)
        {
            AvailableModules = new ObservableCollection<FoundModuleInfoViewModel>();
            scanner = _scanner;
            openConfig = _openConfig;
            configurationsProvider = _configurationsProvider;
            Progress = 0;
            StartCommand = new RelayCommand(() =>
                {
                    AvailableModules.Clear();
                    lastFoundModulesCount = 0;
                    Progress = 0;

                    // The scanner reports back through ScanStateChanged.
                    scanner.BeginScan(ScanStateChanged);
                },
                () => Math.Abs(Progress) < double.Epsilon);
            // Only requests cancellation; the scan's end arrives later through ScanStateChanged,
            // which resets Progress.
            StopCommand = new RelayCommand(() => scanningState.Cancel(),
                () => Progress > 0 && scanningState != null);
        }

        public Visibility EmptyListVisibility => AvailableModules.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

        public string Name => scanner.Name;

        public ObservableCollection<FoundModuleInfoViewModel> AvailableModules { get; set; }

        public ICommand StartCommand { get; }

        public ICommand StopCommand { get; }

        public Visual ScanSettingsWidget => scanner.ScanSettingsWidget;

        public double Progress
        {
            get => progress;
            set
            {
                progress = value;
                // Visible only for values above 0 and up to 100, so 0 and 150 both collapse it.
                ProgressVisibility = progress > 0 && progress <= 100 ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged("Progress");
                RaisePropertyChanged("ProgressVisibility");
                if (progress <= 0)
                {
                    scanningState = null;
                    // Command re-evaluation is queued on the dispatcher, so Start and Stop refresh
                    // their enabled state on the UI thread.
                    Locator.VisualController.Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
                }
            }
        }

        public bool FormIsOpen
        {
            get => formIsOpen;
            set
            {
                formIsOpen = value;
                RaisePropertyChanged("FormIsOpen");
            }
        }

        private void ScanStateChanged(ScanningState state)
        {
            if (scanningState == null)
            {
                // The first report of a scan stores the state and requeries commands, so Stop
                // becomes available.
                scanningState = state;
                Locator.VisualController.Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
            }
            Progress = state.Progress;
            // Growth in the found count triggers adding the newest module, wrapped in a view
            // model, on the dispatcher.
            if (lastFoundModulesCount < state.FoundModules.Count)
            {
                lastFoundModulesCount = state.FoundModules.Count;
                var found = state.FoundModules.LastOrDefault();
                if (found != null)
                    Locator.VisualController.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            AvailableModules.Add(new FoundModuleInfoViewModel(found, openConfig, configurationsProvider));
                            RaisePropertyChanged("EmptyListVisibility");
                        }));
            }

            // An error shows its message and then falls through to end the scan; only InProcess
            // returns early.
            if (state.State == EScanState.IsError)
            {
                Locator.VisualController.ShowInfoMessage(new InfoMessageData(state.ErrorMessage,
                    EInfoMessageType.Error, EDelayType.Medium));
            }
            else if (state.State == EScanState.InProcess)
                return;
            // IsError, IsCanceled and IsSuccess all end the scan by setting Progress to zero, which re-enables
            // Start.
            Progress = 0;
        }
    }
}
