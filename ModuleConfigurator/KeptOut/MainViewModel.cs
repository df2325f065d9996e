/*
 * Acts as the application's visual controller and the main window's view model, and registers
 * itself in Locator so other code can reach it. It provides timed info messages, a single overlay
 * dialog, up to three stacked message boxes and a loading overlay, each shown by setting
 * visibility values and raising change notifications by name. Init builds the child view models on
 * a background task, creates the UI objects through the dispatcher, and publishes them only after
 * they all exist. Configurations can come from the providers list, the scanners view, a file or
 * the recent list, and each of these paths ends in OpenConfiguration, which adds a tab and records
 * file-based opens in the history. OpenConfigSettings, OpenConfigSettingFromFile and
 * OpenConfiguration read objects that Init creates, so they depend on Init having run.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Properties;
using ModuleConfigurator.Storage;
using ModuleConfigurator.View;
using ModuleConfigurator.View.Tabs;
using ModuleConfigurator.ViewModel;

#endregion

namespace ModuleConfigurator
{
    public class MainViewModel : ViewModelBase, IVisualController
    {
        /// <summary>
        /// Backs the Dispatcher property; ShowInfoMessage and Init use it to test for, post to or
        /// block on the UI thread.
        /// </summary>
        private readonly WindowsDispatcherWrapper windowsDispatcherWrapper = new WindowsDispatcherWrapper();

        /// <summary>
        /// Init gives this field a parameterless instance. Each time ModuleDebuggerVisible turns
        /// true, the field is replaced by the tab instance that the false branch later removes and
        /// disposes.
        /// </summary>
        private TabModuleDebuggerViewModel moduleDebugger;
        private Visibility moduleDebuggerCheckBoxVisibility;
        private bool moduleDebuggerVisible;
        private bool moduleLayoutProvidersVisible;
        private bool moduleScannersVisible;
        private bool recentConfigurationsVisible;
        /// <summary>
        /// Never assigned in the constructor, so it starts as Visibility.Visible, the enum's
        /// default value; only the debugger branch of ModuleDebuggerVisible sets it afterwards.
        /// </summary>
        private Visibility tabsPanelVisibility;

        public MainViewModel()
        {
            // Registration happens first. The localization setters, ShowInfoMessage's callers and
            // Init's dispatcher calls all go through Locator.VisualController and expect to reach
            // this instance.
            Locator.VisualController = this;
            InfoMessages = new ObservableCollection<InfoMessageData>();
            MessageBoxes = new ObservableCollection<MessageBoxViewModel>();
            DialogWindowVisibility = Visibility.Collapsed;
            MainViewBlockVisibility = Visibility.Collapsed;
            LoadingWaitVisibility = Visibility.Collapsed;
            moduleDebuggerCheckBoxVisibility = Visibility.Collapsed;
            // The field is set to true, then the property setter below overwrites it with false,
            // so the providers view starts hidden and a change notification is raised.
            moduleLayoutProvidersVisible = true;
            recentConfigurationsVisible = true;
            moduleDebuggerVisible = false;
            ModuleLayoutProvidersVisible = false;
            // OpenConfigSettings reads ModuleLayoutProvidersView, so this command works only after
            // Init has created that view.
            OpenConfigsCommand = new RelayCommand(OpenConfigSettings);
        }

        public ICommand OpenConfigsCommand { get; set; }

        public ModuleLayoutProvidersControl ModuleLayoutProvidersView { get; private set; }

        public ModuleScannersView ModuleScannersView { get; private set; }

        public bool ModuleLayoutProvidersVisible
        {
            get { return moduleLayoutProvidersVisible; }
            set
            {
                moduleLayoutProvidersVisible = value;
                RaisePropertyChanged("ModuleLayoutProvidersVisible");
            }
        }

        /// <summary> Visibility checkbox отладчика модуля. </summary>
        public Visibility ModuleDebuggerCheckBoxVisibility
        {
            get { return moduleDebuggerCheckBoxVisibility; }
            set
            {
                moduleDebuggerCheckBoxVisibility = value;
                RaisePropertyChanged("ModuleDebuggerCheckBoxVisibility");
            }
        }

        /// <summary>
        /// The setter acts only when the value actually changes. It still raises the notification
        /// on every set, so a bound checkbox re-reads the current value.
        /// </summary>
        public bool ModuleDebuggerVisible
        {
            get { return moduleDebuggerVisible; }
            set
            {
                bool oldValue = moduleDebuggerVisible;
                moduleDebuggerVisible = value;
                if (oldValue != moduleDebuggerVisible)
                {
                    if (moduleDebuggerVisible)
                    {
                        // The close callback passes through this property, so closing the tab runs
                        // the same removal path as unchecking the box.
                        moduleDebugger = new TabModuleDebuggerViewModel(
                            () =>
                            {
                                ModuleDebuggerVisible = false;
                                moduleDebugger.Dispose();
                            }, TabsPanel);
                        TabsPanel.AddTab(moduleDebugger);
                        moduleDebugger.CheckWithNotification();
                        // While the debugger tab is open, the recent list is hidden and the tabs
                        // panel is made visible.
                        RecentConfigurationsVisible = false;
                        TabsPanelVisibility = Visibility.Visible;
                    }
                    else
                    {
                        // The debugger's communicator logger is unregistered before the tab is
                        // removed and disposed.
                        LogWindow.UnregisterCommunicationLogger(moduleDebugger.Model.SelectedCommunicator.Communicator);
                        TabsPanel.RemoveTab(moduleDebugger);
                        moduleDebugger.Dispose();
                        // The recent list comes back only once no tabs of any kind remain;
                        // TabsPanelVisibility is left as it is.
                        if (TabsPanel.Tabs.Count == 0)
                        {
                            RecentConfigurationsVisible = true;
                        }
                    }
                }
                RaisePropertyChanged("ModuleDebuggerVisible");
            }
        }

        public bool ModuleScannersVisible
        {
            get { return moduleScannersVisible; }
            set
            {
                moduleScannersVisible = value;
                RaisePropertyChanged("ModuleScannersVisible");
            }
        }

        public RecentConfigurationsViewModel RecentConfigurations { get; private set; }

        public bool RecentConfigurationsVisible
        {
            get { return recentConfigurationsVisible; }
            set
            {
                recentConfigurationsVisible = value;
                RaisePropertyChanged("RecentConfigurationsVisible");
            }
        }

        public TabsPanelViewModel TabsPanel { get; private set; }

        public Visibility TabsPanelVisibility
        {
            get { return tabsPanelVisibility; }
            private set
            {
                tabsPanelVisibility = value;
                RaisePropertyChanged("TabsPanelVisibility");
            }
        }

        /// <summary>
        /// These auto-properties raise no notification themselves, so ShowDialog, ShowMessageBox
        /// and ShowLoadingDialog raise it by name after each change.
        /// </summary>
        public ObservableCollection<InfoMessageData> InfoMessages { get; set; }
        public object DialogWindow { get; set; }
        public Visibility DialogWindowVisibility { get; set; }
        public ObservableCollection<MessageBoxViewModel> MessageBoxes { get; set; }
        public Visibility MainViewBlockVisibility { get; set; }
        public Visibility LoadingWaitVisibility { get; set; }
        /// <summary>
        /// Compared with CultureInfo.CurrentUICulture.Name by the localization getters, so at most
        /// one of the two can read as true.
        /// </summary>
        internal const string EnUs = "en-US";
        internal const string RuRu = "ru-RU";

        /// <summary>
        /// Setting either localization to true switches App.Language to that culture; false (the
        /// user unchecks it) switches nothing. The getters read CurrentUICulture, which does not
        /// change until restart, so the check marks keep showing the running culture.
        /// </summary>
        [Localizable(true)]
        public bool RuLocalization
        {
            get { return CultureInfo.CurrentUICulture.Name == RuRu; }
            set
            {
                if (value)
                {
                    // Only the culture setting changes here; the running UI culture stays as it
                    // is, which is why the restart message follows.
                    App.Language = CultureInfo.GetCultureInfo(RuRu);
                    Locator.VisualController.ShowMessageBox(Resources.MainViewModel_For_the_change_to_take_effect__you_must_restart_the_application);
                }
                // Both names are raised because the two menu items are read from the same culture,
                // even when the value was false and nothing changed.
                RaisePropertyChanged("EnLocalization");
                RaisePropertyChanged("RuLocalization");
            }
        }


        [Localizable(true)]
        public bool EnLocalization
        {
            get { return CultureInfo.CurrentUICulture.Name == EnUs; }
            set
            {
                if (value)
                {
                    App.Language = CultureInfo.GetCultureInfo(EnUs);
                    Locator.VisualController.ShowMessageBox(Resources.MainViewModel_For_the_change_to_take_effect__you_must_restart_the_application);
                }
                RaisePropertyChanged("EnLocalization");
                RaisePropertyChanged("RuLocalization");
            }
        }

        #region Public Methods

        /// <summary>
        /// A call from a background thread posts the add to the UI thread; a call on the UI thread
        /// adds it directly. Either way, a one-shot timer removes the message later, for example
        /// about 3 s after the call when DelayTimeMs is 3000.
        /// </summary>
        public void ShowInfoMessage(InfoMessageData infoMessageData)
        {
            if (Dispatcher.IsInvokeRequired)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    InfoMessages.Add(infoMessageData);
                    // Commands re-evaluate their CanExecute because the message list has changed.
                    CommandManager.InvalidateRequerySuggested();
                }));
            }
            else
            {
                InfoMessages.Add(infoMessageData);
            }

            // The timer is bound to the UI dispatcher, so its tick removes the message on that
            // thread. It is kept in no field; its own tick stops it, so it fires once.
            var messageTime = new System.Windows.Threading.DispatcherTimer(
                TimeSpan.FromMilliseconds(infoMessageData.DelayTimeMs),
                System.Windows.Threading.DispatcherPriority.Normal,
                (s, e) =>
                {
                    ((System.Windows.Threading.DispatcherTimer) s).Stop();
                    InfoMessages.Remove(infoMessageData);
                    CommandManager.InvalidateRequerySuggested();
                }, Dispatcher.Dispatcher);
            messageTime.Start();
        }


        /// <summary>
        /// The Closed handler is attached before the view is shown. Closing the view clears
        /// DialogWindow and collapses both the dialog and the blocking overlay.
        /// </summary>
        public void ShowDialog(IDialogView view)
        {
            view.Closed += () =>
            {
                DialogWindow = null;
                MainViewBlockVisibility = Visibility.Collapsed;
                DialogWindowVisibility = Visibility.Collapsed;
                RaisePropertyChanged("DialogWindowVisibility");
                RaisePropertyChanged("DialogWindow");
                RaisePropertyChanged("MainViewBlockVisibility");
            };
            DialogWindow = view;
            DialogWindowVisibility = Visibility.Visible;
            MainViewBlockVisibility = Visibility.Visible;

            // All three values are auto-properties without notification, so each one is raised so
            // that the bindings pick up the new dialog.
            RaisePropertyChanged("DialogWindowVisibility");
            RaisePropertyChanged("DialogWindow");
            RaisePropertyChanged("MainViewBlockVisibility");
        }

        /// <summary>
        /// The work is always posted to the application dispatcher. The method can therefore be
        /// called from any thread, and it returns before the box exists.
        /// </summary>
        public void ShowMessageBox(string message, MessageBoxButton buttons, System.Windows.Forms.MessageBoxIcon icon, Action<System.Windows.Forms.DialogResult> result = null) => Application.Current.Dispatcher.BeginInvoke((Delegate) new Action(() =>
                                                                                                                                                                                                                                    {
                                                                                                                                                                                                                                        // A null callback is replaced with an empty action,
                                                                                                                                                                                                                                        // so the close path can invoke it without a check.
                                                                                                                                                                                                                                        result = result ?? (r =>
                                                                                                                                                                                                                                        {
                                                                                                                                                                                                                                        });

                                                                                                                                                                                                                                        // Declared before it is assigned so the close lambda
                                                                                                                                                                                                                                        // can capture the variable and remove this exact
                                                                                                                                                                                                                                        // instance.
                                                                                                                                                                                                                                        MessageBoxViewModel messageBox = null;
                                                                                                                                                                                                                                        messageBox = new MessageBoxViewModel("", message, buttons, icon, r =>
                                                                                                                                                                                                                                        {
                                                                                                                                                                                                                                            result?.Invoke(r);
                                                                                                                                                                                                                                            // Closing a box runs the caller's callback first,
                                                                                                                                                                                                                                            // then removes the box and collapses the overlay.
                                                                                                                                                                                                                                            MessageBoxes.Remove(messageBox);
                                                                                                                                                                                                                                            MainViewBlockVisibility = Visibility.Collapsed;
                                                                                                                                                                                                                                            RaisePropertyChanged("MainViewBlockVisibility");
                                                                                                                                                                                                                                            RaisePropertyChanged("MessageBoxes");
                                                                                                                                                                                                                                        });
                                                                                                                                                                                                                                        MainViewBlockVisibility = Visibility.Visible;
                                                                                                                                                                                                                                        RaisePropertyChanged("MainViewBlockVisibility");
                                                                                                                                                                                                                                        MessageBoxes.Add(messageBox);
                                                                                                                                                                                                                                        // No more than three boxes are kept: adding a fourth
                                                                                                                                                                                                                                        // drops the oldest at index 0. For example, A, B, C
                                                                                                                                                                                                                                        // plus D leaves B, C, D.
                                                                                                                                                                                                                                        if (MessageBoxes.Count > 3)
                                                                                                                                                                                                                                        {
                                                                                                                                                                                                                                            MessageBoxes.Remove(MessageBoxes[0]);
                                                                                                                                                                                                                                            RaisePropertyChanged("MessageBoxes");
                                                                                                                                                                                                                                        }
                                                                                                                                                                                                                                    }));


        /// <summary>
        /// Shows the blocking overlay with the wait indicator and returns the action that hides
        /// both again. The caller must invoke that action; Init does so in its finally block. The
        /// returned action collapses both values outright and keeps no count of other loads still
        /// running.
        /// </summary>
        public Action ShowLoadingDialog()
        {
            MainViewBlockVisibility = Visibility.Visible;
            LoadingWaitVisibility = Visibility.Visible;
            RaisePropertyChanged("MainViewBlockVisibility");
            RaisePropertyChanged("LoadingWaitVisibility");
            return () =>
            {
                MainViewBlockVisibility = Visibility.Collapsed;
                LoadingWaitVisibility = Visibility.Collapsed;
                RaisePropertyChanged("MainViewBlockVisibility");
                RaisePropertyChanged("LoadingWaitVisibility");
            };
        }

        /// <summary>
        /// Exposes the wrapper as the IVisualController dispatcher. Init reaches it through
        /// Locator.VisualController, and that resolves to this same object.
        /// </summary>
        public IDispatcher Dispatcher => windowsDispatcherWrapper;
        #endregion

        /// <summary>
        /// Returns at once; the setup runs on a background task while the loading overlay blocks
        /// the view. View models that are not UI elements are built on the task. The tabs panel and
        /// the two controls are built through Dispatcher.Invoke, which blocks until each is
        /// created, so every later step can read them. Each stage's elapsed time goes to the debug
        /// output.
        /// </summary>
        public void Init()
        {
            Action closeLoadingDialogAction = ShowLoadingDialog();
            var sb = new StringBuilder();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var stopwatch = Stopwatch.StartNew();
                    // Its close callback hides the providers view, and a chosen layout goes
                    // through OpenConfiguration.
                    var moduleConfigurationsProvidersViewModel = new ModuleLayoutsProvidersViewModel(() => ModuleLayoutProvidersVisible = false,
                                                                                                     c => OpenConfiguration(c));
                    sb.Append("ModuleLayoutsProvidersViewModel" + stopwatch.Elapsed);
                    stopwatch.Restart();


                    // Gets both open paths, the dialog-based OpenConfigSettings and the file-based
                    // OpenConfigSettingFromFile, plus a callback that hides the recent list.
                    RecentConfigurations = new RecentConfigurationsViewModel(OpenConfigSettings, OpenConfigSettingFromFile, () => RecentConfigurationsVisible = false);
                    Debug.WriteLine("RecentConfigurationsViewModel" + stopwatch.Elapsed);
                    stopwatch.Restart();

                    Locator.VisualController.Dispatcher.Invoke(() => TabsPanel = new TabsPanelViewModel(this));
                    Debug.WriteLine("TabsPanelViewModel" + stopwatch.Elapsed);
                    stopwatch.Restart();

                    // Depends on the providers view model and RecentConfigurations built above,
                    // and must run after them.
                    Locator.VisualController.Dispatcher.Invoke(() => ModuleLayoutProvidersView = new ModuleLayoutProvidersControl(moduleConfigurationsProvidersViewModel, RecentConfigurations));
                    Debug.WriteLine("ModuleLayoutProvidersControl" + stopwatch.Elapsed);
                    stopwatch.Restart();

                    // The provider is read once at this point. Every configuration the scanners
                    // view opens later uses this provider, whatever is selected afterwards.
                    var selectedConfigsProvider = ModuleLayoutProvidersView.ViewModel.SelectedProvider;
                    Locator.VisualController.Dispatcher.Invoke(() => ModuleScannersView = new ModuleScannersView(
                                                                                            () => ModuleScannersVisible = false,
                                                                                            selectedConfigsProvider,
                                                                                            (configInfo, communicationInfo) =>
                                                                                            {
                                                                                                // The scanner callback posts to the UI thread. It
                                                                                                // creates and opens the layout, opens its
                                                                                                // communication, and then hides the scanners view.
                                                                                                Locator.VisualController.Dispatcher.BeginInvoke(() =>
                                                                                                                                                {
                                                                                                                                                    var configuration = OpenConfiguration(selectedConfigsProvider.CreateModuleLayout(configInfo));

                                                                                                                                                    configuration.OpenCommunication(communicationInfo);
                                                                                                                                                    ModuleScannersVisible = false;
                                                                                                                                                });
                                                                                            }));
                    Debug.WriteLine("ModuleScannersView" + stopwatch.Elapsed);
                    stopwatch.Restart();

                    // Selecting a configuration highlights the matching tabs; deselecting it or
                    // passing null clears all highlights.
                    ModuleLayoutProvidersView.ViewModel.SelectedConfigurationChanged += (isSelected, config) =>
                    {
                        if (isSelected && config != null)
                        {
                            TabsPanel.AccentConfigurations(config);
                        }
                        else
                        {
                            TabsPanel.ClearConfigurationAccents();
                        }
                    };

                    moduleDebugger = new TabModuleDebuggerViewModel();
                    Debug.WriteLine("TabModuleDebuggerViewModel" + stopwatch.Elapsed);
                    stopwatch.Restart();

                    // OpenConfiguration writes history through this storage, so file-based opens
                    // depend on Init having got this far.
                    Locator.RecentConfigurationsStorage = RecentConfigurations;
                    // These properties have private auto setters with no notification, so the
                    // bindings are refreshed here once everything exists.
                    RaisePropertyChanged("TabsPanel");
                    RaisePropertyChanged("ModuleLayoutProvidersView");
                    RaisePropertyChanged("ModuleScannersView");
                    RaisePropertyChanged("RecentConfigurations");
                    // The debugger checkbox appears only when the user rights contain
                    // ModuleDebugger; the main window adds that right for the /service argument.
                    ModuleDebuggerCheckBoxVisibility = Locator.UserRights.Contains(EUserRight.ModuleDebugger) ? Visibility.Visible : Visibility.Collapsed;
                    var providers = ModuleLayoutProvidersView.ViewModel.Providers;
                    // Each provider is asked to refresh its configuration list, the last step of
                    // setup.
                    providers.ForEach(x => x.UpdateConfigInfos());
                    Debug.WriteLine("  var providers = ModuleLayoutProvidersView.ViewModel.Providers;" + stopwatch.Elapsed);
                    stopwatch.Restart();
                }
                catch (Exception e)
                {
                    // Any failure in the setup stops the remaining steps. ShowMessageBox posts to
                    // the UI thread, so it can be called from this task.
                    Locator.VisualController.ShowMessageBox(e.Message);
                }
                finally
                {
                    // Runs on success and on failure alike, so the loading overlay is always
                    // lifted.
                    closeLoadingDialogAction();
                }
            });
        }


        /// <summary>
        /// The load runs on a background task, and the selected provider is read on that task. The
        /// file name is passed on, so the opened configuration is added to the recent history. Used
        /// by file drops and by the recent list.
        /// </summary>
        internal void OpenConfigSettingFromFile(string fileName)
        {
            Task.Factory.StartNew(() => XmlConfigurationsStorage.LoadFromFile(fileName, ModuleLayoutProvidersView.ViewModel.SelectedProvider, x =>
            {
                OpenConfiguration(x, fileName);
                RecentConfigurationsVisible = false;
            }));
        }

        private void OpenConfigSettings()
        {
            // The storage call receives the selected provider, and its callback supplies the
            // layout and its file name, which lead to a tab and a history entry.
            XmlConfigurationsStorage.Load(ModuleLayoutProvidersView.ViewModel.SelectedProvider, (x, fileName) =>
            {
                OpenConfiguration(x, fileName);
                RecentConfigurationsVisible = false;
            });
        }

        /// <summary> Отображает модуль в новой вкладке. </summary>
        /// <param name="moduleConfiguration">Конфигурация модуля.</param>
        /// <param name="fileName">Имя файла конфигурации, если имеется.</param>
        internal ModuleLayoutViewModel OpenConfiguration(IModuleLayout moduleConfiguration, string fileName = null)
        {
            // A null layout returns null and changes nothing, so callers must be ready for a null
            // result.
            if (moduleConfiguration == null)
            {
                return null;
            }
            // Opening any configuration hides the providers view and the recent list.
            ModuleLayoutProvidersVisible = false;
            // The close callback disposes the tab's model before removing the tab.
            var newConfiguration = new TabModuleConfigurationViewModel(t =>
            {
                t.Model.Dispose();
                TabsPanel.RemoveTab(t);
            }, moduleConfiguration, TabsPanel, fileName);
            TabsPanel.AddTab(newConfiguration);


            RecentConfigurationsVisible = false;

            // Only configurations that come from a file are recorded, with the current time and
            // the module's name.
            if (fileName != null)
            {
                Locator.RecentConfigurationsStorage.AddItemLogFileInHistory(new RecentConfigurationInfo(RecentConfigurationsViewModel.RemoveItem)
                {
                    FileName = fileName,
                    DateTime = DateTime.Now,
                    ModuleName = moduleConfiguration.ModuleInfo.Name
                });
            }
            return newConfiguration.Model;
        }
    }
}
