/*
 * Connects one module configuration to a chosen communicator plugin and runs reads and writes of
 * the module's parameter registers and commands. The constructor builds the communicator widgets
 * from the configuration and restores the last-used one from settings. It also picks the alarm,
 * reset and EEPROM commands out of the module's command list and sets the first, disconnected UI
 * state. Transfers are asynchronous: BeginRead and BeginWrite callbacks report progress, then a
 * final state that hides the progress panel, clears ReadOrWriteNow, re-enables the tree and asks
 * WPF to re-query CanExecute on the dispatcher. The ConnectionChanged handler flips the connect
 * buttons, reads the firmware version, and starts or stops a timer that polls the alarm-logic
 * register.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using ModuleConfigurator.Common;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Communicators.CommunicatorBase;
using ModuleConfigurator.DefaultPlugins;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.Plugins;
using ModuleConfigurator.Properties;
using ModuleConfigurator.XmlModuleConfigurationsProvider;
using Timer = System.Threading.Timer;

namespace ModuleConfigurator.ViewModel
{
    /// <summary>
    /// Holds the selected communicator and the shared ReadOrWriteNow flag, which most command
    /// CanExecute checks read, so at most one progress-tracked transfer is offered at a time.
    /// </summary>
    public sealed class CommunicationViewModel : ViewModelBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// Created stopped in the constructor. It starts (due 0, period 500 ms) on connect only
        /// when the module has an alarm-logic parameter, and stops on disconnect and in Dispose.
        /// Its callback runs on a thread-pool thread.
        /// </summary>
        private readonly Timer alarmLogicTimer;
        /// <summary>
        /// This and the next three are looked up once in the constructor by tag or image name. Each
        /// stays null when the module has no such command, and the matching UI command then shows
        /// an error box instead.
        /// </summary>
        private readonly IModuleCommand lockAlarmModuleCommand;
        private readonly IModuleCommand recordToEepromModuleCommand;
        private readonly IModuleCommand resetModuleCommand;
        private readonly IModuleCommand unlockAlarmModuleCommand;
        /// <summary>
        /// True while disconnected, so the communicator's settings can only be edited when no link
        /// is open.
        /// </summary>
        private bool communicatorSettingsEnable;
        private CommunicatorWidgetBase selectedCommunicator;

        #endregion

        /// <summary>
        /// Shared CanExecute: false when no communicator is selected, when it is not connected, or
        /// while a progress-tracked read or write is running.
        /// </summary>
        private bool CheckCommandCanExecute()
        {
            return SelectedCommunicator != null &&
                   SelectedCommunicator.Communicator.IsConnected &&
                   !ReadOrWriteNow;
        }

        #region .ctor

        /// <summary>
        /// Throws ArgumentNullException for a null layout. The order matters: communicators must
        /// exist before the last-used one is looked up, and the special commands must be found
        /// before the lock button's visibility is decided.
        /// </summary>
        public CommunicationViewModel(ModuleLayoutViewModel configurationViewModel)
        {
            communicatorSettingsEnable = true;
            ConfigurationViewModel = configurationViewModel ?? throw new ArgumentNullException(nameof(configurationViewModel));
            // A static setting on CommunicatorBase, so the module's test period is set for the
            // communicator class as a whole rather than for one instance.
            CommunicatorBase.TestConnectionPeriodMs = ConfigurationViewModel.ModuleConfiguration.TestConnectionPeriod;

            alarmLogicTimer = new Timer(AlarmLogicReader, null, Timeout.Infinite, Timeout.Infinite);

            // Must run before the LastCommunicatorName lookup and the first-item fallback below,
            // which both search Communicators.
            FillWidgetCommunicatorList();

            ModuleCommands = new ObservableCollection<ModuleCommandViewModel>();

            // Shows the connecting indicator first. If the link is still down when BeginConnect
            // calls back, the disconnected handler is run by hand to hide the indicator and show
            // the Connect button again. Success is left to the ConnectionChanged event subscribed
            // in the SelectedCommunicator setter.
            ConnectCommand = new RelayCommand(() =>
            {
                ConnectingProcessVisibility = Visibility.Visible;
                RaisePropertyChanged(nameof(ConnectingProcessVisibility));
                selectedCommunicator.Communicator.BeginConnect(() =>
                {
                    if (selectedCommunicator.Communicator.IsConnected) return;
                    Communicator_ConnectionChanged(null, new CommunicatorConnectionChangedEventArgs(false));
                });
            }, () => SelectedCommunicator != null);

            DisconnectCommand = new RelayCommand(() =>
            {
                // Cyclic parameter reading is stopped before the link is dropped.
                ConfigurationViewModel.StopRefreshParameters();
                selectedCommunicator.Communicator.Disconnect();
            });

            // Writes the whole tree, honouring each group's skip-global-commands setting, and
            // locks the tree until the write's final callback re-enables it.
            UploadAllCommand = new RelayCommand(() =>
            {
                ConfigurationViewModel.TreeViewEnable = false;
                WriteGroup(configurationViewModel.ParameterGroupViewModel, true);
            }, () =>
            {
                if (SelectedCommunicator == null) return false;
                // With an alarm-logic parameter present, uploads are allowed only while the Lock
                // button is visible. That happens when the module reported the logic as unlocked
                // (a true module value). Without that parameter, connected and idle is enough.
                if (CheckCommandCanExecute() &&
                    LockAlarmLogicVisibility == Visibility.Visible)
                    return true;

                return ConfigurationViewModel.ModuleConfiguration.AlarmLogicParameter == null &&
                       SelectedCommunicator.Communicator.IsConnected &&
                       !ReadOrWriteNow;
            });

            UploadCurrentGroupCommand = new RelayCommand(() =>
            {
                ConfigurationViewModel.TreeViewEnable = false;
                // Same rules as UploadAllCommand, but only the selected group is written and skip
                // settings are not considered.
                WriteGroup(configurationViewModel.SelectedGroup);
            }, () =>
            {
                if (SelectedCommunicator == null) return false;
                if (CheckCommandCanExecute() &&
                    LockAlarmLogicVisibility == Visibility.Visible)
                    return true;

                return ConfigurationViewModel.ModuleConfiguration.AlarmLogicParameter == null &&
                       SelectedCommunicator.Communicator.IsConnected &&
                       !ReadOrWriteNow;
            });

            // The tree is locked before the read starts, as its end may come on the queue thread
            // at once, and unlocked again when ReadGroup starts none for a group with nothing to read.
            DownloadAllCommand = new RelayCommand(() =>
            {
                ConfigurationViewModel.TreeViewEnable = false;
                // Arguments: copy module values into current values, read all descendants, show
                // progress, honour skip settings.
                ReadGroup(configurationViewModel.ParameterGroupViewModel, false, false, true, true);
                if (!ReadOrWriteNow) ConfigurationViewModel.TreeViewEnable = true;
            }, () => CheckCommandCanExecute());
            DownloadCurrentGroupCommand = new RelayCommand(() =>
            {
                ConfigurationViewModel.TreeViewEnable = false;
                // Same as DownloadAllCommand for the selected group only, with skip settings not
                // considered.
                ReadGroup(configurationViewModel.SelectedGroup, false, false, true, false);
                if (!ReadOrWriteNow) ConfigurationViewModel.TreeViewEnable = true;
            }, () => CheckCommandCanExecute());

            UnLockAlarmLogicCommand = new RelayCommand(() =>
            {
                if (unlockAlarmModuleCommand != null)
                {
                    // showMessages is false, so a successful unlock shows no info message; an
                    // error still shows its box.
                    ExecuteCommand(unlockAlarmModuleCommand, false);
                }
                else
                {
                    Locator.VisualController.ShowMessageBox(Resources.CommunicationViewModel_CommandLockAlarmLogicNotFound,
                        MessageBoxButton.OK, MessageBoxIcon.Error, null);
                }
            }, () => CheckCommandCanExecute());
            LockAlarmLogicCommand = new RelayCommand(() =>
            {
                if (lockAlarmModuleCommand != null)
                {
                    // As for unlock: no success message, error box only.
                    ExecuteCommand(lockAlarmModuleCommand, false);
                }
                else
                {
                    Locator.VisualController.ShowMessageBox(Resources.CommunicationViewModel_CommandUnockAlarmLogicNotFound,
                        MessageBoxButton.OK, MessageBoxIcon.Error, null);
                }
            }, () => CheckCommandCanExecute());


            ResetCommand = new RelayCommand(() =>
            {
                if (resetModuleCommand != null)
                {
                    // Goes through ExecuteCommand with messages on, so the command's own
                    // confirmation and Notify flag apply.
                    ExecuteCommand(resetModuleCommand);
                }
                else
                {
                    Locator.VisualController.ShowMessageBox(Resources.CommunicationViewModel_CommandResetModuleNotFound,
                        MessageBoxButton.OK, MessageBoxIcon.Error, null);
                }
            }, () => CheckCommandCanExecute());

            // Writes the module's record-to-EEPROM command (found below) once the user agrees;
            // like Reset it has a button of its own, since commands with an icon stay out of the
            // command list.
            SaveToEepromCommand = new RelayCommand(() =>
            {
                if (recordToEepromModuleCommand != null)
                {
                    // The user is asked here first. If the command also has IsRequiresConfirmation
                    // set, ExecuteCommand asks a second time.
                    Locator.VisualController.ShowMessageBox(Resources.CommunicationViewModel_SaveToEEPROMQuestion,
                        MessageBoxButton.YesNo, MessageBoxIcon.Question, r =>
                        {
                            if (r == DialogResult.Yes) ExecuteCommand(recordToEepromModuleCommand);
                        });
                }
                else
                {
                    Locator.VisualController.ShowMessageBox(Resources.CommunicationViewModel_CommandSaveToEEPORMNotFound,
                        MessageBoxButton.OK, MessageBoxIcon.Error, null);
                }
            }, () => CheckCommandCanExecute());

            OpenInDebuggerCommand = new RelayCommand(() =>
            {

            });

            // Restores the communicator whose Title equals the saved name. A name with no match
            // leaves the choice to the fallback below.
            if (!string.IsNullOrEmpty(Settings.Default.LastCommunicatorName))
            {
                var com = Communicators.Find(x => x.Title == Settings.Default.LastCommunicatorName);
                if (com != null)
                {
                    SelectedCommunicator = com;
                    RaisePropertyChanged(nameof(SelectedCommunicator));
                }
            }

            // With an empty Communicators list nothing is selected and selectedCommunicator stays
            // null.
            if (selectedCommunicator == null && Communicators.Count > 0) SelectedCommunicator = Communicators[0];

            var commands = ConfigurationViewModel.ModuleConfiguration.ModuleCommands.ToList();

            // Tag matches for unlock and lock are exact and case-sensitive. Find returns the first
            // match when several commands share a tag.
            unlockAlarmModuleCommand = commands.Find(x => x.Tag == "UnlockAlarm");
            lockAlarmModuleCommand = commands.Find(x => x.Tag == "LockAlarm");
            // Matches either of two icon names or the tag "saveall", all compared in lower case,
            // so "SaveAll" and "Drive_Disk.png" also match.
            recordToEepromModuleCommand = commands.Find(x =>
                (x.ImageName != null &&
                 (x.ImageName.ToLower() == "drive_disk.png" || x.ImageName.ToLower() == "disk_black.png")) ||
                (x.Tag != null && x.Tag.ToLower() == "saveall"));
            // Matched on the exact, case-sensitive image name only.
            resetModuleCommand = commands.Find(x => x.ImageName == "arrow_circle_double.png");

            // Both lock buttons start hidden or pending until the alarm parameter's module value
            // is first reported through the handler subscribed below.
            UnlockAlarmLogicVisibility = Visibility.Collapsed;

            // Lock is hidden when the module has no alarm logic or lacks either the lock or the
            // unlock command.
            if (ConfigurationViewModel.ModuleConfiguration.AlarmLogicParameter == null ||
                unlockAlarmModuleCommand == null ||
                lockAlarmModuleCommand == null)
                LockAlarmLogicVisibility = Visibility.Collapsed;

            // The subscription keeps the Lock and Unlock buttons and module-command updates in
            // step with the alarm-logic value read by the timer.
            if (ConfigurationViewModel.ModuleConfiguration.AlarmLogicParameter != null)
                ConfigurationViewModel.ModuleConfiguration.AlarmLogicParameter.ModuleValueOrCurrentValueChanged +=
                    AlarmLogicParameter_ModuleValueOrCurrentValueChanged;

            // Runs the disconnected branch once to set the initial state: Connect shown, settings
            // enabled, timer stopped, parameters compared.
            Communicator_ConnectionChanged(null, new CommunicatorConnectionChangedEventArgs(false));

            // The verifier is shown only to users holding the ModuleDebugger right.
            VerifyWriteAndReadVisibility = Locator.UserRights.Contains(EUserRight.ModuleDebugger)
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Created last, after every command and communicator field above is set.
            WriteAndReadVerifierViewModel = new WriteAndReadVerifierViewModel(this);
        }


        #endregion

        #region Props

        public ModuleLayoutViewModel ConfigurationViewModel { get; set; }

        /// <summary>
        /// Set by progress-tracked reads and by WriteGroup, and cleared in their final callbacks.
        /// It raises no change event; commands notice it through the CommandManager re-query those
        /// callbacks post.
        /// </summary>
        public bool ReadOrWriteNow { get; set; }

        public ObservableCollection<ModuleCommandViewModel> ModuleCommands { get; }

        /// <summary>
        /// Mirrors the connection state and is set together with IsConnected in the
        /// ConnectionChanged handler.
        /// </summary>
        public bool ModuleCommandsIsEnabled { get; private set; }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Filled once in the constructor, in the order of the configuration's communications,
        /// skipping names no plugin provides.
        /// </summary>
        public List<CommunicatorWidgetBase> Communicators { get; private set; }

        public bool CommunicatorSettingsEnable
        {
            get => communicatorSettingsEnable;
            private set
            {
                communicatorSettingsEnable = value;
                RaisePropertyChanged(nameof(CommunicatorSettingsEnable));
            }
        }

        public string SelectedSettingsTitle
        {
            get
            {
                // Needs a selected communicator; the setter raises this property's change whenever
                // the selection changes.
                return string.Format(Resources.CommunicationViewModel_Settings, selectedCommunicator.Title);
            }
        }

        public CommunicatorWidgetBase SelectedCommunicator
        {
            get => selectedCommunicator;
            // The value must be non-null, since it is dereferenced at once. The previous
            // communicator's events and logger are removed first, so only one communicator ever
            // feeds these handlers and the log window.
            set
            {
                if (selectedCommunicator != null)
                {
                    selectedCommunicator.Communicator.ConnectionChanged -= Communicator_ConnectionChanged;
                    selectedCommunicator.Communicator.ErrorEvent -= Communicator_ErrorEvent;
                    selectedCommunicator.Communicator.StateMessageChanged -= Communicator_StateMessageChanged;
                    LogWindow.UnregisterCommunicationLogger(selectedCommunicator.Communicator);
                }

                selectedCommunicator = value;
                selectedCommunicator.Communicator.ConnectionChanged += Communicator_ConnectionChanged;
                selectedCommunicator.Communicator.ErrorEvent += Communicator_ErrorEvent;
                selectedCommunicator.Communicator.StateMessageChanged += Communicator_StateMessageChanged;
                // The log label joins the module name and the communicator name.
                LogWindow.RegisterCommunicationLogger(ConfigurationViewModel.ModuleConfiguration.ModuleInfo.Name + " по " + selectedCommunicator.Communicator.Name, selectedCommunicator.Communicator);
                // Saving the title here is what lets the constructor's lookup restore this choice
                // next time.
                Settings.Default.LastCommunicatorName = selectedCommunicator.Title;
                RaisePropertyChanged(nameof(SelectedCommunicator));
                RaisePropertyChanged(nameof(SelectedSettingsTitle));
            }
        }

        public string ReadCurrentNodeToolTip
        {
            get
            {
                string groupName = null;

                // With no selected group or parameter group, the name stays null and formats as an
                // empty string.
                if (ConfigurationViewModel?.SelectedGroup?.ParameterGroup != null)
                    groupName = ConfigurationViewModel.SelectedGroup.ParameterGroup.Name;
                return string.Format(Resources.CommunicationView_ReadCurrentNode, groupName);
            }
        }

        public string WriteCurrentNodeToolTip
        {
            get
            {
                string groupName = null;

                if (ConfigurationViewModel?.SelectedGroup?.ParameterGroup != null)
                    groupName = ConfigurationViewModel.SelectedGroup.ParameterGroup.Name;
                return string.Format(Resources.CommunicationView_WriteCurrentNode, groupName);
            }
        }

        #region Commands

        public ICommand ConnectCommand { get; }

        public ICommand DisconnectCommand { get; }

        public ICommand UploadAllCommand { get; }

        public ICommand UploadCurrentGroupCommand { get; }

        public ICommand DownloadAllCommand { get; }

        public ICommand DownloadCurrentGroupCommand { get; }

        public ICommand ResetCommand { get; }

        public ICommand SaveToEepromCommand { get; }

        public ICommand OpenInDebuggerCommand { get; }

        public ICommand UnLockAlarmLogicCommand { get; }

        public ICommand LockAlarmLogicCommand { get; }

        #endregion

        #region Properties Visibility

        public Visibility ConnectVisibility { get; set; }

        public Visibility ConnectingProcessVisibility { get; set; }

        public Visibility DisconnectVisibility { get; set; }

        public Visibility AlarmLogicVisibility { get; set; }

        public Visibility LockAlarmLogicVisibility { get; set; }

        public Visibility UnlockAlarmLogicVisibility { get; set; }

        public Visibility VerifyWriteAndReadVisibility { get; set; }

        #endregion

        public WriteAndReadVerifierViewModel WriteAndReadVerifierViewModel { get; set; }
        #endregion

        #region Public Methods

        public void Dispose()
        {
            // Disposes only the currently selected communicator; the timer is stopped before it is
            // disposed.
            SelectedCommunicator.Communicator.Dispose();
            alarmLogicTimer.Change(Timeout.Infinite, Timeout.Infinite);
            alarmLogicTimer.Dispose();
            LogWindow.UnregisterCommunicationLogger(selectedCommunicator.Communicator);
        }

        /// <summary>
        /// Raises change events for the connection visibilities and the selection, then lets the
        /// selected widget refresh its own view. It needs a selected communicator.
        /// </summary>
        public void UpdateAllView()
        {
            RaisePropertyChanged(nameof(ConnectVisibility));
            RaisePropertyChanged(nameof(DisconnectVisibility));
            RaisePropertyChanged(nameof(AlarmLogicVisibility));
            RaisePropertyChanged(nameof(ConnectingProcessVisibility));
            RaisePropertyChanged(nameof(SelectedCommunicator));
            SelectedCommunicator.UpdateView();
        }

        #endregion

        #region Private Methods

        #region Handlers

        /// <summary>
        /// Reacts only to module-value changes with a non-null value. Convert.ToBoolean turns a
        /// value such as 1 or "True" into true: the logic is unlocked, Lock is shown and each
        /// module command gets EnableUpdate(true). False does the reverse.
        /// </summary>
        private void AlarmLogicParameter_ModuleValueOrCurrentValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (!e.IsModuleValueChanged || e.ModuleValue == null) return;

            var old = LockAlarmLogicVisibility;

            if (Convert.ToBoolean(e.ModuleValue))
            {
                LockAlarmLogicVisibility = Visibility.Visible;
                UnlockAlarmLogicVisibility = Visibility.Collapsed;
                foreach (var moduleCommandViewModel in ModuleCommands) moduleCommandViewModel.EnableUpdate(true);
            }
            else
            {
                LockAlarmLogicVisibility = Visibility.Collapsed;
                UnlockAlarmLogicVisibility = Visibility.Visible;
                foreach (var moduleCommandViewModel in ModuleCommands) moduleCommandViewModel.EnableUpdate(false);
            }

            RaisePropertyChanged(nameof(LockAlarmLogicVisibility));
            RaisePropertyChanged(nameof(UnlockAlarmLogicVisibility));
            // CanExecute is re-queried only when Lock visibility really changed, because the
            // upload commands depend on it; repeated polls of the same value cost nothing.
            if (old != LockAlarmLogicVisibility)
                UpdateCanExecuteAllCommandAsync();
        }

        #endregion

        /// <summary>
        /// Asks first when the command requires confirmation; a No answer sends nothing.
        /// showMessages affects only the success notice, never the error box.
        /// </summary>
        private void ExecuteCommand(IModuleCommand moduleCommand, bool showMessages = true)
        {
            if (moduleCommand.IsRequiresConfirmation)
            {
                Locator.VisualController.ShowMessageBox(
                    string.Format(Resources.CommunicationViewModel_PerformCommand, moduleCommand.Name),
                    MessageBoxButton.YesNo,
                    MessageBoxIcon.Question, dr =>
                    {
                        if (dr != DialogResult.Yes) return;

                        Write();
                    });
            }
            else
            {
                Write();
            }


            void Write()
            {
                // The communicator is read when Write runs, which may be after the dialog closes,
                // not when ExecuteCommand was called.
                var communicator = selectedCommunicator.Communicator;

                var regs = new List<IRegister>
                    {moduleCommand.Register};

                // Sends the command's single register at Low priority. InProcess and Canceled are
                // ignored, success shows a notice only when showMessages and the command's Notify
                // flag are both set, and an unknown state throws.
                communicator.BeginWrite(regs, ECommunicatorRequestPriority.Low, true, feedBack =>
                {
                    switch (feedBack.State)
                    {
                        case ECommunicatorRequestState.InProcess:
                            return;
                        case ECommunicatorRequestState.CompletedWithSuccess:
                            if (showMessages &&
                                moduleCommand.Notify)
                                Locator.VisualController.ShowInfoMessage(new InfoMessageData(string.Format(Resources.CommunicationViewModel_CommandSuccess, moduleCommand.Name), EInfoMessageType.Info));
                            break;
                        case ECommunicatorRequestState.CompleteWithError:
                            Locator.VisualController.ShowMessageBox(
                                string.Format(Resources.CommunicationViewModel_CommandError, moduleCommand.Name),
                                MessageBoxButton.OK, MessageBoxIcon.Error, null);
                            return;
                        case ECommunicatorRequestState.Canceled:
                            return;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                });
            }
        }

        /// <summary>
        /// Does nothing when not connected. rootParametersOnly takes the group's own parameters
        /// unfiltered; otherwise all descendants are taken minus write-only and private-write-only
        /// registers. An empty list returns before ReadOrWriteNow is touched, which is why
        /// DownloadAll checks it afterwards to unlock the tree.
        /// </summary>
        public void ReadGroup(DefaultNodeEditorViewModel parameterGroup, 
            bool isEqualValuesWithModuleValues = true, 
            bool rootParametersOnly = false, 
            bool withProgress = true,
            bool considerSkipGlobalCommandsProperty = false)
        {
            if (!selectedCommunicator.Communicator.IsConnected) return;
            var allParameterViewModels = rootParametersOnly
                ? parameterGroup.ParameterViewModels
                : parameterGroup.GetAllParameterViewModels(considerSkipGlobalCommandsProperty)
                    .FindAll(x => x.Parameter.Register.AccessMode != ERegisterAccessMode.WriteOnly &&
                                  x.Parameter.Register.AccessMode != ERegisterAccessMode.PrivateWriteOnly);

            if (allParameterViewModels.Count <= 0) return;

            // With withProgress false no panel is shown and ReadOrWriteNow stays as it was. The
            // final callback still hides the panel, clears the flag and re-enables the tree.
            if (withProgress)
            {
                ReadOrWriteNow = true;
                ConfigurationViewModel.ReadWriteProgressText = Resources.CommunicationViewModel_Reading;
                ConfigurationViewModel.ReadWritePanelVisibility = Visibility.Visible;
                ConfigurationViewModel.ReadWriteProgressValue = 0;
            }
            selectedCommunicator.Communicator.BeginRead(allParameterViewModels.Select(x => x.Parameter.Register), ECommunicatorRequestPriority.Normal,
                                                       feedBack => ReadFeedBackPropertyChangedHandle(feedBack, isEqualValuesWithModuleValues, allParameterViewModels));
        }

        /// <summary>
        /// Filters out only WriteOnly registers, so unlike ReadGroup private-write-only parameters
        /// are read here.
        /// </summary>
        public void ReadParameters(List<ParameterViewModel> parameters, bool isEqualValuesWithModuleValues = true, bool withProgress = true, bool isAsync = true)
        {
            if (!selectedCommunicator.Communicator.IsConnected) return;
            var allParameterViewModels =
                parameters.FindAll(x => x.Parameter.Register.AccessMode != ERegisterAccessMode.WriteOnly);

            if (allParameterViewModels.Count <= 0) return;

            if (isAsync)
            {
                if (withProgress)
                {
                    ReadOrWriteNow = true;
                    ConfigurationViewModel.ReadWriteProgressText = Resources.CommunicationViewModel_Reading;
                    ConfigurationViewModel.ReadWritePanelVisibility = Visibility.Visible;
                    ConfigurationViewModel.ReadWriteProgressValue = 0;
                }

                selectedCommunicator.Communicator.BeginRead(allParameterViewModels.Select(x => x.Parameter.Register), ECommunicatorRequestPriority.Normal,
                                                        feedBack => ReadFeedBackPropertyChangedHandle(feedBack, isEqualValuesWithModuleValues, allParameterViewModels));
            }
            else
            {
                // The synchronous path applies the values right after Read returns and never
                // touches the progress panel or ReadOrWriteNow.
                selectedCommunicator.Communicator.Read(allParameterViewModels.Select(x => x.Parameter.Register));
                if (isEqualValuesWithModuleValues)
                    allParameterViewModels.ForEach(x => x.CompareModuleValueWithCurrentValue());
                else
                    allParameterViewModels.ForEach(x => x.CopyModuleValueToCurrentValue());
            }
        }

        /// <summary>
        /// InProcess only moves the progress bar. Success, error and cancel all end in Final; an
        /// error also shows its message as a short info message first.
        /// </summary>
        private void ReadFeedBackPropertyChangedHandle(CommunicatorRequestCallback callback,
                                                       bool isEqualValuesWithModuleValues,
                                                       List<ParameterViewModel> parameterViewModels)
        {
            switch (callback.State)
            {
                case ECommunicatorRequestState.InProcess:
                    ConfigurationViewModel.ReadWriteProgressValue = callback.PercentageProgress;
                    break;
                case ECommunicatorRequestState.CompletedWithSuccess:
                    Final();
                    break;
                case ECommunicatorRequestState.CompleteWithError:
                    Locator.VisualController.ShowInfoMessage(new InfoMessageData(callback.ErrorMessage, EInfoMessageType.Error, EDelayType.Short));
                    Final();
                    break;
                case ECommunicatorRequestState.Canceled:
                    Final();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            void Final()
            {
                // Every parameter whose register belongs to a batch that failed to read is reset.
                foreach (var reg in callback.FinishedRegistersInfos.Where(x => !x.IsSuccess).Select(x => x.Registers))
                {
                    // For example, if a failed batch holds registers A and B, every parameter on A
                    // or B is reset. This runs before compare or copy, so those parameters are
                    // then handled as having no module value.
                    parameterViewModels.FindAll(x => reg.Contains(x.Parameter.Register)).ForEach(x => x.ResetToNullValue());
                }

                ConfigurationViewModel.ReadWriteProgressValue = callback.PercentageProgress;
                ConfigurationViewModel.ReadWritePanelVisibility = Visibility.Collapsed;
                ReadOrWriteNow = false;
                UpdateCanExecuteAllCommandAsync();

                // True compares each module value with the current value; false copies the module
                // value into the current value.
                if (isEqualValuesWithModuleValues)
                    parameterViewModels.ForEach(x => x.CompareModuleValueWithCurrentValue());
                else
                    parameterViewModels.ForEach(x => x.CopyModuleValueToCurrentValue());

                ConfigurationViewModel.ParameterGroupEditor?.Refresh();
                ConfigurationViewModel.TreeViewEnable = true;
            }
        }

        /// <summary>
        /// Unlike ReadGroup, there is no connection or empty-list check, and ReadOrWriteNow is set
        /// before filtering. An empty selection is still handed to BeginWrite, and its final
        /// callback is what clears the flag.
        /// </summary>
        private void WriteGroup(DefaultNodeEditorViewModel parameterGroup, 
            bool considerSkipGlobalCommandsProperty = false)
        {
            ReadOrWriteNow = true;
            var allParameters = parameterGroup.GetAllParameterViewModels(considerSkipGlobalCommandsProperty);

            // Only parameters with an edited value whose register can be written are sent;
            // read-only and private-write-only registers are skipped.
            allParameters = allParameters.FindAll(
                x => x.Parameter.CurrentValue != null &&
                     x.Parameter.Register.AccessMode != ERegisterAccessMode.ReadOnly &&
                     x.Parameter.Register.AccessMode != ERegisterAccessMode.PrivateWriteOnly);

            // Each selected value is committed before the registers are handed to BeginWrite.
            allParameters.ForEach(x => x.CommitCurrentValue());

            ConfigurationViewModel.ReadWriteProgressText = Resources.CommunicationViewModel_Writing;
            ConfigurationViewModel.ReadWritePanelVisibility = Visibility.Visible;
            ConfigurationViewModel.ReadWriteProgressValue = 0;
            selectedCommunicator.Communicator.BeginWrite(allParameters.Select(x => x.Parameter.Register), ECommunicatorRequestPriority.Normal, false, feedBack =>
            {
                ConfigurationViewModel.ReadWriteProgressValue = feedBack.PercentageProgress;

                // Progress is updated on every callback; the panel and flags are restored once the
                // write ends: Completed, Error or Cancelled (by a disconnect or a lost link).
                if (feedBack.State != ECommunicatorRequestState.CompletedWithSuccess &&
                    feedBack.State != ECommunicatorRequestState.CompleteWithError &&
                    feedBack.State != ECommunicatorRequestState.Canceled)
                    return;

                ConfigurationViewModel.ReadWritePanelVisibility = Visibility.Collapsed;
                ReadOrWriteNow = false;
                UpdateCanExecuteAllCommandAsync();

                ConfigurationViewModel.ParameterGroupEditor?.Refresh();
                ConfigurationViewModel.TreeViewEnable = true;

                // Only a write that ended with an error reports failed parameters; a cancel
                // restores the UI silently.
                if (feedBack.State != ECommunicatorRequestState.CompleteWithError)
                    return;

                foreach (var errRegInfo in feedBack.FinishedRegistersInfos)
                {
                    if (!errRegInfo.IsSuccess)
                    {
                        var name = new StringBuilder();

                        foreach (var register in errRegInfo.Registers)
                        {
                            // Several parameters may share one register, so each register can add
                            // more than one name, one per line.
                            foreach (var par in allParameters.FindAll(x => x.Parameter.Register == register))
                            {
                                name.Append(par.Parameter.Name);
                                name.AppendLine();
                            }
                        }

                        var one = Resources.CommunicationViewModel_ErrorWritingParam;
                        var more = Resources.CommunicationViewModel_ErrorWritingParams;
                        // The singular text is chosen by the batch's register count, not by the
                        // number of names. One register shared by two parameters still uses the
                        // singular text followed by both names.
                        Locator.VisualController.ShowInfoMessage(
                            new InfoMessageData(errRegInfo.Registers.Count() == 1
                                                    ? one + " " + name
                                                    : more + " " + name, EInfoMessageType.Error, EDelayType.Long));
                    }
                }
            });
        }

        private static void UpdateCanExecuteAllCommandAsync()
        {
            // Posted to the UI dispatcher because transfer callbacks may end on another thread.
            // InvalidateRequerySuggested makes WPF call every CanExecute again.
            Locator.VisualController.Dispatcher.BeginInvoke((Action)CommandManager.InvalidateRequerySuggested);
        }

        /// <summary>
        /// Rebuilds the list from scratch. Commands with an image name never appear, since they
        /// have dedicated buttons. Hidden commands are left out, as are private-only ones unless
        /// the user has the private-write right. The tooltips are refreshed too because they name
        /// the selected group.
        /// </summary>
        public void UpdateModuleCommands(IEnumerable<IModuleCommand> commands)
        {
            ModuleCommands.Clear();
            foreach (var moduleCommand in commands)
            {
                var isPrivateVisibleOnly = moduleCommand.IsPrivateVisibleOnly &&
                                           !Locator.UserRights.Contains(EUserRight.PrivateWriteAccessParametersWriteToModule);
                if (moduleCommand.IsVisible &&
                    !isPrivateVisibleOnly &&
                    string.IsNullOrEmpty(moduleCommand.ImageName))
                    ModuleCommands.Add(new ModuleCommandViewModel(moduleCommand, c => ExecuteCommand(c)));
            }

            RaisePropertyChanged(nameof(ReadCurrentNodeToolTip));
            RaisePropertyChanged(nameof(WriteCurrentNodeToolTip));
        }

        /// <summary>
        /// Timer callback. It reads the alarm-logic register at System priority with no callback,
        /// and the result is not handled here. It needs an alarm-logic parameter, which is why the
        /// timer only starts when one exists.
        /// </summary>
        private void AlarmLogicReader(object o)
        {
            selectedCommunicator.Communicator.BeginRead(new List<IRegister>
                {
                    ConfigurationViewModel.ModuleConfiguration.AlarmLogicParameter.Register
                },
                ECommunicatorRequestPriority.System,
                null);
        }

        private void FillWidgetCommunicatorList()
        {
            if (Communicators == null) Communicators = new List<CommunicatorWidgetBase>();
            foreach (var info in ConfigurationViewModel.ModuleConfiguration.Communications)
            {
                // Each communication entry gets a fresh plugin instance by name. A null result,
                // such as an unknown name, is skipped without any message.
                var communicatorWidget = PluginHost
                    .GetNewPluginInstanceByName<CommunicatorWidgetBase>(
                        info.CommunicatorName);

                if (communicatorWidget != null)
                {
                    CommunicatorWidgetBase.InitializeCommunicatorWidget(communicatorWidget, info);
                    Communicators.Add(communicatorWidget);
                }
            }
        }

        /// <summary>
        /// Static: it shows the communicator's error text in a message box and touches no instance
        /// state.
        /// </summary>
        private static void Communicator_ErrorEvent(object sender, CommunicatorErrorEventArgs e)
        {
            Locator.VisualController.ShowMessageBox(e.ErrorMessage, MessageBoxButton.OK, MessageBoxIcon.Error, null);
        }

        private static void Communicator_StateMessageChanged(object sender, CommunicatorStateChangedEventArgs e)
        {
            Locator.VisualController.ShowInfoMessage(new InfoMessageData(e.StateMessage));
        }

        /// <summary>
        /// Runs for the real event and when called by hand with false from the constructor and from
        /// a failed connect. Connecting locks settings, reads the firmware version, starts reading
        /// the selected group and starts alarm polling. Disconnecting stops the timer and compares
        /// every parameter again.
        /// </summary>
        private void Communicator_ConnectionChanged(object sender, CommunicatorConnectionChangedEventArgs e)
        {
            if (e.IsConnected)
            {
                CommunicatorSettingsEnable = false;
                DisconnectVisibility = Visibility.Visible;
                ConnectVisibility = Visibility.Collapsed;
                ConnectingProcessVisibility = Visibility.Collapsed;
                ReadAndDisplayModuleVersion();
                ConfigurationViewModel.ReadCurrentParametersOrStartCircleReading(ConfigurationViewModel.SelectedGroup);
                if (ConfigurationViewModel.ModuleConfiguration.AlarmLogicParameter != null)
                    alarmLogicTimer.Change(0, 500);
            }
            else
            {
                CommunicatorSettingsEnable = true;
                DisconnectVisibility = Visibility.Collapsed;
                ConnectVisibility = Visibility.Visible;
                ConnectingProcessVisibility = Visibility.Collapsed;
                alarmLogicTimer.Change(Timeout.Infinite, Timeout.Infinite);
                ConfigurationViewModel.ParameterGroupViewModel.GetAllParameterViewModels(false).ForEach(par => par.CompareModuleValueWithCurrentValue());
                ConfigurationViewModel.FirmWareVersionDisplaySetVisibility();
            }
            // Both flags are set for either branch before their change events are raised, and the
            // command re-query is posted to the dispatcher.
            IsConnected = e.IsConnected;
            ModuleCommandsIsEnabled = e.IsConnected;
            RaisePropertyChanged(nameof(IsConnected));
            RaisePropertyChanged(nameof(ModuleCommandsIsEnabled));
            RaisePropertyChanged(nameof(DisconnectVisibility));
            RaisePropertyChanged(nameof(ConnectVisibility));
            RaisePropertyChanged(nameof(ConnectingProcessVisibility));
            Locator.VisualController.Dispatcher.BeginInvoke((Action)CommandManager.InvalidateRequerySuggested);
        }

        private void ReadAndDisplayModuleVersion()
        {
            // Modules without firmware parameters skip version detection entirely.
            if (ConfigurationViewModel.ModuleConfiguration.FirmwareParameters == null) return;
            SelectedCommunicator.Communicator.BeginRead(
                ConfigurationViewModel.ModuleConfiguration.FirmwareParameters.Select(x => x.Register), ECommunicatorRequestPriority.Low, ReadStateCallback);
        }

        /// <summary>
        /// Acts only on a final success or error; a cancelled read leaves the version as it was.
        /// Any firmware parameter still lacking a module value aborts with an information box.
        /// </summary>
        private void ReadStateCallback(CommunicatorRequestCallback callback)
        {
            if (callback.State != ECommunicatorRequestState.CompletedWithSuccess &&
                callback.State != ECommunicatorRequestState.CompleteWithError)
                return;

            var values = new List<int>();

            foreach (var firmwareParameter in ConfigurationViewModel.ModuleConfiguration.FirmwareParameters)
            {
                if (firmwareParameter.ModuleValue == null)
                {
                    Locator.VisualController.ShowMessageBox(
                        "Текущая версия модуля не определена. Значение параметра " + firmwareParameter.Tag +
                        " не прочитано.", MessageBoxButton.OK,
                        MessageBoxIcon.Information, null);
                    return;
                }

                // A dotted value adds each part as its own number. A non-numeric part makes
                // int.Parse throw.
                var str = firmwareParameter.ModuleValue.ToString();
                if (str.Contains("."))
                    values.AddRange(str.Split('.').Select(int.Parse));
                else
                    values.Add(int.Parse(str));
            }
            var sb = new StringBuilder();

            // The first number is written as-is, each later one padded to two digits. For example,
            // values 2, 5 and 13 give the key "20513", which is displayed as "2.5.13". A later
            // part of 100 or more adds three digits.
            for (var i = 0; i < values.Count; i++)
            {
                var v = values[i];
                if (i == 0) sb.Append(v);
                else sb.Append(v.ToString("00"));
            }

            var version = sb.ToString();

            // A configured version matches when the key starts with it, so 205 matches the key
            // "20513"; of several matches the longest (the largest number) wins, so with 2 and
            // 205 configured the key "20513" picks 205, and an exact match always wins.
            var fitmwareVersion = ConfigurationViewModel.FirmWareVersionsSource.Where(x =>
                version.StartsWith(x.Version.ToString(CultureInfo.InvariantCulture)))
                .OrderByDescending(x => x.Version).FirstOrDefault();

            if (fitmwareVersion != null)
            {
                ConfigurationViewModel.SelectedFirmWareVersion = fitmwareVersion;
            }
            else
            {
                // With no configured match, the key is parsed as a ushort. "20513" fits, while a
                // key above 65535, such as "205130", fails and only shows the message.
                if (!ushort.TryParse(version, out var ver))
                {
                    Locator.VisualController.ShowMessageBox(
                        $"Текущая версия модуля не определена. Версия модуля '{version}' не может быть правильно сконвертирована",
                        MessageBoxButton.OK,
                        MessageBoxIcon.Information, null);
                    return;
                }

                // The configuration is filtered by an unnamed version built from the parsed
                // number.
                ConfigurationViewModel.FilterConfigByFirmWareVersion(new XmlFirmwareVersion("", ver));
            }

            var noVersion = Resources.CommunicationViewModel_NotDetermined;

            // The text shows the dotted form of the numbers, or the not-determined text when the
            // key is empty.
            ConfigurationViewModel.FirmWareCurrentModuleVersionText = string.IsNullOrEmpty(version) ? noVersion : string.Join(".", values);
            ConfigurationViewModel.FirmWareVersionDisplaySetVisibility();
        }

        #endregion
    }
}
