/*
 * Drives the main window. It registers itself as the application's visual controller, and then
 * Init builds the tab panel, layout-provider, scanner and recent-configuration views on a
 * background task while a loading overlay blocks the window. Message boxes, full-window dialogs
 * and the loading overlay share the MainViewBlockVisibility dimming layer, and their notifications
 * are raised by hand because those properties are plain auto-properties. Configurations opened
 * from files, the recent list or the scanner become tabs through OpenConfiguration, which also
 * records file-based openings in the recent history. The module debugger tab is created and torn
 * down by the setter of a flag property.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Communicators.CommunicatorBase;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Storage;
using ModuleConfigurator.View;
using ModuleConfigurator.View.Tabs;
using ModuleConfigurator.ViewModel;
using ModuleConfigurator.XmlModuleConfigurationsProvider;
using Action = System.Action;

namespace ModuleConfigurator
{
    /// <summary>
    /// Модель представления основного окна.
    /// </summary>
    public class MainViewModel : ViewModelBase, IVisualController
    {
        /// <summary>
        /// Culture names that the localization getters compare against CurrentUICulture.Name and
        /// that the setters apply.
        /// </summary>
        internal const string EnUs = "en-US";
        internal const string RuRu = "ru-RU";

        /// <summary>
        /// Создает модель представления.
        /// </summary>
        public MainViewModel()
        {
            // Registered first, so everything that reaches the UI through
            // Locator.VisualController, including Init's background task and the localization
            // setters, talks to this instance.
            Locator.VisualController = this;

            InfoMessages = new ObservableCollection<InfoMessageData>();
            MessageBoxes = new ObservableCollection<MessageBoxViewModel>();

            DialogWindowVisibility = Visibility.Collapsed;
            MainViewBlockVisibility = Visibility.Collapsed;
            LoadingWaitVisibility = Visibility.Collapsed;
            moduleDebuggerCheckBoxVisibility = Visibility.Collapsed;

            // The field is set to true and then the property to false, which leaves the
            // layout-provider tab hidden but still raises a change notification for it.
            moduleLayoutProvidersVisible = true;
            recentConfigurationsVisible = true;
            moduleDebuggerVisible = false;
            ModuleLayoutProvidersVisible = false;

            OpenConfigsCommand = new RelayCommand(OpenConfigSettings);
        }

        /// <summary>
        /// Bound command that loads a configuration through the selected provider; it reads
        /// ModuleLayoutProvidersView, which exists only after Init has built it.
        /// </summary>
        public ICommand OpenConfigsCommand { get; set; }

        /// <summary>
        /// Представление вкладки "Конфигурации".
        /// </summary>
        public ModuleLayoutProvidersControl ModuleLayoutProvidersView { get; private set; }


        /// <summary>
        /// Представление сканера модулей.
        /// </summary>
        public ModuleScannersView ModuleScannersView { get; private set; }

        /// <summary>
        /// Флаг активности вкладки "Конфигурации".
        /// </summary>
        public bool ModuleLayoutProvidersVisible
        {
            get { return moduleLayoutProvidersVisible; }
            set
            {
                moduleLayoutProvidersVisible = value;
                RaisePropertyChanged("ModuleLayoutProvidersVisible");
            }
        }

        public Visibility ModuleDebuggerCheckBoxVisibility
        {
            get { return moduleDebuggerCheckBoxVisibility; }
            set { moduleDebuggerCheckBoxVisibility = value; RaisePropertyChanged("ModuleDebuggerCheckBoxVisibility"); }
        }

        public bool ModuleDebuggerVisible
        {
            get { return moduleDebuggerVisible; }
            set
            {
                // Work runs only on a real change, so setting the current value again creates or
                // removes no tab; the notification is raised either way.
                if (moduleDebuggerVisible != value)
                {
                    moduleDebuggerVisible = value;
                    if (moduleDebuggerVisible)
                    {
                        // The tab's close action routes back through this setter, so closing the
                        // tab runs the same teardown branch as unchecking the option.
                        moduleDebugger = new TabModuleDebuggerViewModel(() =>
                        {
                            ModuleDebuggerVisible = false;
                            moduleDebugger.Dispose();
                        }, TabsPanel);
                        TabsPanel.AddTab(moduleDebugger);
                        moduleDebugger.CheckWithNotification();
                        // Opening the debugger hides the recent-configuration list and shows the
                        // tab panel; in this class the panel is made visible only here.
                        RecentConfigurationsVisible = false;
                        TabsPanelVisibility = Visibility.Visible;
                    }
                    else
                    {
                        // The logger registered for the debugger's selected communicator is
                        // detached before the tab goes away.
                        LogWindow.UnregisterCommunicationLogger(moduleDebugger.Model.SelectedCommunicator.Communicator);
                        TabsPanel.RemoveTab(moduleDebugger);
                        moduleDebugger.Dispose();
                        // The recent list returns only when no tab of any kind is left; for
                        // example, closing the debugger while a configuration tab is open keeps
                        // the list hidden.
                        if (TabsPanel.Tabs.Count == 0)
                            RecentConfigurationsVisible = true;
                    }
                }

                RaisePropertyChanged("ModuleDebuggerVisible");
            }
        }

        /// <summary>
        /// Флаг активности сканера модулей.
        /// </summary>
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

        /// <summary>
        /// Флаг активности "списка последних конфигураций".
        /// </summary>
        public bool RecentConfigurationsVisible
        {
            get { return recentConfigurationsVisible; }
            set
            {
                recentConfigurationsVisible = value;
                RaisePropertyChanged("RecentConfigurationsVisible");
            }
        }

        /// <summary>
        /// Панель вкладок.
        /// </summary>
        public TabsPanelViewModel TabsPanel { get; private set; }

        /// <summary>
        /// Отображение панели вкладок.
        /// </summary>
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
        /// Список информационных сообщений.
        /// </summary>
        public ObservableCollection<InfoMessageData> InfoMessages { get; set; }

        /// <summary>
        /// Диалоговое окно на всё окно приложения.
        /// </summary>
        public object DialogWindow { get; set; }

        /// <summary>
        /// Видимость диалогового окна на всё окно приложения.
        /// </summary>
        public Visibility DialogWindowVisibility { get; set; }

        /// <summary>
        /// Список MessageBox диалоговых окон.
        /// </summary>
        public ObservableCollection<MessageBoxViewModel> MessageBoxes { get; set; }

        /// <summary>
        /// Видимость просвета диалогового окна.
        /// </summary>
        public Visibility MainViewBlockVisibility { get; set; }

        /// <summary>
        /// Видимость отображения ожидания.
        /// </summary>
        public Visibility LoadingWaitVisibility { get; set; }

        /// <summary>
        /// Russian localization.
        /// </summary>
        [System.ComponentModel.Localizable(true)]     
        public bool RuLocalization
        {
            get { return CultureInfo.CurrentUICulture.Name == RuRu; }
            set
            {
                // The new culture is applied only after a restart, so the getters keep reporting
                // the current UI culture until then. Setting false (the user unchecks this
                // language) switches nothing; the notifications check the current one again.
                if (value)
                {
                    App.Language = CultureInfo.GetCultureInfo(RuRu);
                    Locator.VisualController.ShowMessageBox(
                        Properties.Resources.MainViewModel_For_the_change_to_take_effect__you_must_restart_the_application,
                        MessageBoxButton.OK, MessageBoxIcon.Information);
                }
                RaisePropertyChanged("EnLocalization");
                RaisePropertyChanged("RuLocalization");
            }
        }

        /// <summary>
        /// English localization.
        /// </summary>
        [System.ComponentModel.Localizable(true)]
        public bool EnLocalization
        {
            get { return CultureInfo.CurrentUICulture.Name == EnUs; }
            set
            {
                if (value)
                {
                    App.Language = CultureInfo.GetCultureInfo(EnUs);
                    Locator.VisualController.ShowMessageBox(
                        Properties.Resources.MainViewModel_For_the_change_to_take_effect__you_must_restart_the_application,
                        MessageBoxButton.OK, MessageBoxIcon.Information);
                }
                RaisePropertyChanged("EnLocalization");
                RaisePropertyChanged("RuLocalization");
            }
        }

        /// <summary>
        /// Добавляет информационное сообщение в список информационных сообщений.
        /// </summary>
        /// <param name="infoMessageData">Данные информационного сообщения.</param>
        public void ShowInfoMessage(InfoMessageData infoMessageData)
        {
            // The collection is bound to the view, so it is changed on the dispatcher thread. It
            // is changed directly when already on that thread; otherwise it is posted with
            // BeginInvoke, and in that case command state is also requeried.
            if (Dispatcher.IsInvokeRequired)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    InfoMessages.Add(infoMessageData);
                    CommandManager.InvalidateRequerySuggested();
                }));
            else
                InfoMessages.Add(infoMessageData);

            // A timer on the window dispatcher removes the message after its delay. For example, a
            // DelayTimeMs of 3000 removes it about three seconds after this call, and the tick
            // handler stops the timer, so it fires once.
            var timer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(infoMessageData.DelayTimeMs),
                System.Windows.Threading.DispatcherPriority.Normal,
                (s, e) =>
                    {
                        ((System.Windows.Threading.DispatcherTimer) s).Stop();
                        InfoMessages.Remove(infoMessageData);
                        CommandManager.InvalidateRequerySuggested();
                    }, Dispatcher.Dispatcher);
            timer.Start();
        }

        /// <summary>
        /// Вывод диалогового окна на экран.
        /// </summary>
        /// <param name="view">Представление диалогового окна.</param>
        public void ShowDialog(IDialogView view)
        {
            // Closing restores the window: it clears the dialog and hides both the dialog and the
            // dimming layer, with notifications raised manually because these are auto-properties.
            view.Closed += new Action(() =>
            {
                DialogWindow = null;
                MainViewBlockVisibility = Visibility.Collapsed;
                DialogWindowVisibility = Visibility.Collapsed;
                RaisePropertyChanged("DialogWindowVisibility");
                RaisePropertyChanged("DialogWindow");
                RaisePropertyChanged("MainViewBlockVisibility");
            });
            // One full-window dialog is shown at a time. A second call replaces DialogWindow,
            // while the first dialog's Closed handler still clears whatever is shown when it
            // fires.
            DialogWindow = view;
            DialogWindowVisibility = Visibility.Visible;
            MainViewBlockVisibility = Visibility.Visible;
            RaisePropertyChanged("DialogWindowVisibility");
            RaisePropertyChanged("DialogWindow");
            RaisePropertyChanged("MainViewBlockVisibility");
        }

        /// <summary>
        /// Вывод MessageBox диалогового окна.
        /// </summary>
        /// <param name="message">Отображаемое сообщение.</param>
        /// <param name="buttons">Кнопки диалогового окна.</param>
        /// <param name="icon">Отображаемая иконка.</param>
        /// <param name="result">Действия на результат.</param>
        public void ShowMessageBox(string message, MessageBoxButton buttons, MessageBoxIcon icon, Action<DialogResult> result = null)
        {
            // Everything is posted to the application dispatcher, so this can be called from any
            // thread and returns before the box exists; the result action runs later, from the
            // box's callback.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A missing result action becomes a no-op, so the callback can invoke it
                    // without further checks.
                    if(result == null)
                        result = r => { };

                    // Declared before construction so the callback lambda can refer to its own box
                    // when removing it.
                    MessageBoxViewModel messageBox = null;
                    messageBox = new MessageBoxViewModel("", message, buttons, icon, r =>
                        {
                            if(result != null)
                                result(r);
                            MessageBoxes.Remove(messageBox);
                            MainViewBlockVisibility = Visibility.Collapsed;
                            RaisePropertyChanged("MainViewBlockVisibility");
                            RaisePropertyChanged("MessageBoxes");
                        });

                    MainViewBlockVisibility = Visibility.Visible;
                    RaisePropertyChanged("MainViewBlockVisibility");

                    MessageBoxes.Add(messageBox);
                    // At most three boxes are kept, and adding a fourth drops the oldest at index
                    // 0; for example, boxes A, B and C followed by D leave B, C and D.
                    if (MessageBoxes.Count > 3)
                    {
                        MessageBoxes.Remove(MessageBoxes[0]);
                        RaisePropertyChanged("MessageBoxes");
                    }
                }));
        }

        /// <summary>
        /// Включает отображение ожидания и блокирует всё остальное.
        /// Возвращает действие которое нужно будет вызвать для закрытия окна ожидания.
        /// </summary>
        /// <returns>Действие, которое нужно будет вызвать для закрытия окна ожидания.</returns>
        public Action ShowLoadingDialog()
        {
            // The caller owns closing: the returned action hides the overlay and the dimming layer
            // again, and Init calls it in a finally block.
            MainViewBlockVisibility = Visibility.Visible;
            LoadingWaitVisibility = Visibility.Visible;
            RaisePropertyChanged("MainViewBlockVisibility");
            RaisePropertyChanged("LoadingWaitVisibility");
            return new Action(() =>
            {
                MainViewBlockVisibility = Visibility.Collapsed;
                LoadingWaitVisibility = Visibility.Collapsed;
                RaisePropertyChanged("MainViewBlockVisibility");
                RaisePropertyChanged("LoadingWaitVisibility");
            });
        }

        /// <summary>
        /// Диспетчер управления потоком окон.
        /// </summary>
        public IDispatcher Dispatcher { get { return windowsDispatcherWrapper; } }

        /// <summary>
        /// Dispatcher returns this single wrapper, which the class uses for thread checks and for
        /// marshalling work.
        /// </summary>
        private readonly WindowsDispatcherWrapper windowsDispatcherWrapper = new WindowsDispatcherWrapper();
        private TabModuleDebuggerViewModel moduleDebugger;
        private Visibility moduleDebuggerCheckBoxVisibility;
        private bool moduleDebuggerVisible;
        private bool moduleLayoutProvidersVisible;
        private bool moduleScannersVisible;
        private bool recentConfigurationsVisible;
        private Visibility tabsPanelVisibility;

        /// <summary>
        /// Инициализация основного окна.
        /// </summary>
        public void Init()
        {
            // Static value copied onto the communicator base before any view or communicator is
            // set up, so every communicator shares it.
            CommunicatorBase.AddressMultiplicator = XmlConstants.AddressMultiplicator;
            // The loading overlay is shown on the calling thread; the rest of the setup runs on a
            // pool task.
            var closeLoadingDialogAction = ShowLoadingDialog();
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // The provider view model is built on the worker thread; its callbacks
                        // hide the layout tab and open a chosen layout as a configuration tab.
                        var moduleConfigurationsProvidersViewModel = new ModuleLayoutsProvidersViewModel(
                            () => ModuleLayoutProvidersVisible = false,
                            c => OpenConfiguration(c));

                        RecentConfigurations = new RecentConfigurationsViewModel(OpenConfigSettings, OpenConfigSettingFromFile, () => RecentConfigurationsVisible = false);

                        // WPF objects must be created on the UI thread, so each one is built with
                        // a blocking Invoke; TabsPanel has to exist before the selection handler
                        // and OpenConfiguration use it.
                        Locator.VisualController.Dispatcher.Invoke(new Action(() => TabsPanel = new TabsPanelViewModel(this)));
                        Locator.VisualController.Dispatcher.Invoke(new Action(() => ModuleLayoutProvidersView = new ModuleLayoutProvidersControl(moduleConfigurationsProvidersViewModel, RecentConfigurations)));

                        // The provider selected at this moment is captured once, and the scanner
                        // always creates layouts from it, even if the selection changes later.
                        var selectedConfigsProvider = ModuleLayoutProvidersView.ViewModel.SelectedProvider;
                        Locator.VisualController.Dispatcher.Invoke(new Action(() => ModuleScannersView = new ModuleScannersView(this, () => ModuleScannersVisible = false, selectedConfigsProvider, (configInfo, communicationInfo) =>
                            {
                                // Posted asynchronously, so the scanner's callback returns before
                                // the configuration tab is opened and the scanner view is hidden.
                                Locator.VisualController.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        OpenConfiguration(selectedConfigsProvider.CreateModuleLayout(configInfo))
                                        .OpenCommunication(communicationInfo); // Открывает конфигурацию и открывает меню связи с созданной конфигурацией.

                                        ModuleScannersVisible = false;
                                    }));
                            })));

                        // Selecting a configuration highlights its matching tabs; deselection or a
                        // null configuration clears all highlights.
                        ModuleLayoutProvidersView.ViewModel.SelectedConfigurationChanged += (isSelected, config) =>
                            {
                                if (isSelected && config != null)
                                    TabsPanel.AccentConfigurations(config);
                                else
                                    TabsPanel.ClearConfigurationAccents();
                            };
                        // Published here, so OpenConfiguration can record recent files only after
                        // Init has reached this line.
                        Locator.RecentConfigurationsStorage = RecentConfigurations;

                        // These properties were assigned on the worker without notifying, so
                        // bindings are refreshed explicitly once all of them are set.
                        RaisePropertyChanged("TabsPanel");
                        RaisePropertyChanged("ModuleLayoutProvidersView");
                        RaisePropertyChanged("ModuleScannersView");
                        RaisePropertyChanged("RecentConfigurations");
                        // The debugger option is shown only when Locator.UserRights already holds
                        // the ModuleDebugger right at this point.
                        ModuleDebuggerCheckBoxVisibility = Locator.UserRights.Contains(EUserRight.ModuleDebugger) ? Visibility.Visible : Visibility.Collapsed;

                        // Configuration lists are loaded last, after the selection handler is
                        // attached.
                        ModuleLayoutProvidersView.ViewModel.Providers.ForEach(x => x.UpdateConfigInfos());
                    }
                    catch (Exception e)
                    {
                        // Any failure during setup is reported in an information message box, and
                        // the views built before the failure stay in place.
                        Locator.VisualController.ShowMessageBox(e.Message, MessageBoxButton.OK, MessageBoxIcon.Information);
                    }
                    finally
                    {
                        // Runs on success and failure alike, so the loading overlay is always
                        // closed.
                        closeLoadingDialogAction();
                    }
                });
        }


        /// <summary>
        /// Открывает настройки конфигураций вкладку.
        /// </summary>
        internal void OpenConfigSettingFromFile(string fileName)
        {
            // Loading starts on a pool task with the currently selected provider; the callback
            // opens the loaded layout with its file name, so it enters the recent history.
            Task.Factory.StartNew(() => XmlConfigurationsStorage.LoadFromFile(fileName, ModuleLayoutProvidersView.ViewModel.SelectedProvider,
                x =>
                {
                    OpenConfiguration(x, fileName);
                    RecentConfigurationsVisible = false;
                }));
        }

        /// <summary>
        /// Открывает настройки конфигураций.
        /// </summary>
        private void OpenConfigSettings()
        {
            // Unlike the file variant, Load is called on the current thread; its callback supplies
            // the file name together with the layout.
            XmlConfigurationsStorage.Load(ModuleLayoutProvidersView.ViewModel.SelectedProvider,
                                             (x, fileName) =>
                                             {
                                                 OpenConfiguration(x, fileName);
                                                 RecentConfigurationsVisible = false;
                                             });
        }

        /// <summary>
        /// Открывает вкладку конфигурации и добавляет её в основное меню.
        /// </summary>
        /// <param name="moduleConfiguration">Конфигурация.</param>
        /// <param name="fileName">Имя файла конфигурации.</param>
        internal ModuleLayoutViewModel OpenConfiguration(IModuleLayout moduleConfiguration, string fileName = null)
        {
            // A null layout opens nothing and yields null.
            if(moduleConfiguration == null)
                return null;

            ModuleLayoutProvidersVisible = false;

            // Closing the tab disposes its model and removes the tab from the panel.
            var conf = new TabModuleConfigurationViewModel(t =>
                {
                    t.Model.Dispose();
                    TabsPanel.RemoveTab(t);
                }, moduleConfiguration, TabsPanel, fileName);
                
            TabsPanel.AddTab(conf);
            RecentConfigurationsVisible = false;

            // Only file-based openings enter the recent history, stamped with the current time and
            // the module name; each entry is given the storage's RemoveItem.
            if(fileName != null)
                Locator.RecentConfigurationsStorage.AddItemLogFileInHistory(new RecentConfigurationInfo(Locator.RecentConfigurationsStorage.RemoveItem) { FileName = fileName, DateTime = DateTime.Now, ModuleName = moduleConfiguration.ModuleInfo.Name });
            
            // The model is returned so callers can act on the new tab, as the scanner callback
            // does when it opens communication.
            return conf.Model;
        }
    }
}
