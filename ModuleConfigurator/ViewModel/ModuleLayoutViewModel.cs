/*
 * The view model behind one opened module configuration. It holds the unfiltered layout, a tree of
 * group view models built from it, and a CommunicationViewModel that reads and writes parameter
 * values. Choosing a firmware version rebuilds the tree from a filtered copy of the layout.
 * Selecting a group goes through SetEditor, which chains editor setup onto one task and caches
 * editors per group, then either reads the group once or starts a timer that keeps rereading
 * refreshing parameters. Edits arrive through AddCommand onto an undo stack, and a snapshot of
 * cloned saved values decides whether the existing file has unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.DefaultPlugins;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.Plugins;
using ModuleConfigurator.Properties;
using ModuleConfigurator.Storage;
using Application = System.Windows.Application;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using TextBox = System.Windows.Controls.TextBox;
using Timer = System.Threading.Timer;


namespace ModuleConfigurator.ViewModel
{
    /// <summary>
    /// Acts as the IHostSupervisor that every editor receives through SetHost in SetEditor. Dispose
    /// stops the refresh timer before disposing the communication view model.
    /// </summary>
    public class ModuleLayoutViewModel : ViewModelBase, IHostSupervisor
    {
        /// <summary>
        /// This is SaveCommand's CanExecute result. It is readonly and set to true, so Save is
        /// always enabled.
        /// </summary>
        private readonly bool enableSaveCommand = true;
        /// <summary>
        /// Editor cache keyed by group view model instances. When a firmware filter or an import
        /// rebuilds the tree, the new view models miss the cache and get fresh editors.
        /// </summary>
        private readonly Dictionary<DefaultNodeEditorViewModel, NodeEditorBase> existEditors = new Dictionary<DefaultNodeEditorViewModel, NodeEditorBase>();
        /// <summary>
        /// Tail of the chain of editor setups. It starts completed, so the first ContinueWith in
        /// SetEditor runs at once.
        /// </summary>
        private Task setEditorTask = Task.CompletedTask;
        /// <summary>
        /// The unfiltered layout. Imports are written into it, and every firmware filter starts
        /// from it. ModuleConfiguration may instead hold a filtered copy.
        /// </summary>
        private readonly IModuleLayout baseModuleConfiguration;
        /// <summary>
        /// Serializes refresh timer callbacks. A tick that arrives while a slow read is still
        /// running waits here instead of overlapping with it.
        /// </summary>
        private readonly object refreshLock = new object();
        private readonly Action _close;
        /// <summary>
        /// AddCommand pushes onto undoCommandsStack and clears this stack. Undo moves a command
        /// from the undo stack here, and Redo moves it back.
        /// </summary>
        private readonly Stack<ISimpleCommand> redoCommandsStack = new Stack<ISimpleCommand>();
        private readonly Stack<ISimpleCommand> undoCommandsStack = new Stack<ISimpleCommand>();
        /// <summary>
        /// Created disabled, with due time and period both Infinite. Change(0, RefreshPeriod)
        /// starts it, and Change(Infinite, Infinite) stops it.
        /// </summary>
        private readonly Timer refreshParametersTimer;
        /// <summary>
        /// Raw search text. SearchCommand and ResetSearchVisibility read it directly. Assigning
        /// through SearchText also raises change notifications for both.
        /// </summary>
        public string _searchText;
        private bool debuggerMode;
        private string fileName;
        private string firmWareCurrentModuleVersionText;
        private Visibility firmWareCurrentModuleVersionTextVisibility;
        private Visibility firmWareModuleVersionComboBoxVisibility;
        private Visibility firmWareVersionsVisibility;
        /// <summary>
        /// The group selected before a firmware filter. It is then replaced by the group with the
        /// same TagsPath in the rebuilt tree, if one exists.
        /// </summary>
        private DefaultNodeEditorViewModel lastSelectedParameterGroup;
        private Visibility readWritePanelVisibility;
        private string readWriteProgressText;
        private int readWriteProgressValue;
        private IVersion selectedFirmWareVersion;
        private DefaultNodeEditorViewModel selectedGroup;
        private bool treeViewEnable;

        /// <summary>
        /// Конструктор восстановления конфигурации.
        /// </summary>
        public ModuleLayoutViewModel(Action close, IModuleLayout moduleConfiguration, string fileName = null)
        {
            // Only moduleConfiguration is checked. The close delegate is stored as given and later
            // invoked by CloseCommand.
            if (moduleConfiguration == null) throw new ArgumentNullException("moduleConfiguration");
            treeViewEnable = true;
            _close = close;

            // ModuleConfiguration starts as the base layout itself. It stays so until a firmware
            // version filters it.
            ModuleConfiguration = baseModuleConfiguration = moduleConfiguration;
            LastSavingParameters = new List<IParameter>(); //параметры которые загружены последними 
            FileName = fileName;

            InitializeCommands();
            // Root tree over the unfiltered group. AddCommand is passed in so the tree can hand
            // undoable edits back to this view model.
            ParameterGroupViewModel = new DefaultNodeEditorViewModel(baseModuleConfiguration.ParametersGroup, AddCommand, this);
            // The snapshot is taken only for an existing file. A new configuration keeps an empty
            // list, which makes IsRequiredSaveConfigurationToExistFile return false.
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName)) UpdateLastSavedParameters();
            CommunicationView = new CommunicationViewModel(this);
            readWritePanelVisibility = Visibility.Collapsed;



            FirmWareVersionsSource = baseModuleConfiguration.FirmwareVersions;
            // Picks the highest version, comparing within 0.0001 rather than exactly; with
            // versions 1.0 and 1.2 it selects 1.2. Setting the property runs
            // FilterConfigByFirmWareVersion, which replaces the tree built above with a filtered
            // one. With no versions the predicate never runs, the result is null, and the setter
            // ignores it.
            SelectedFirmWareVersion = baseModuleConfiguration.FirmwareVersions.FirstOrDefault(x => Math.Abs(x.Version - FirmWareVersionsSource.Max(y => y.Version)) < 0.0001);

            // The version comparer exists only with two or more firmware versions. Otherwise
            // VersionsHelpViewModel stays null.
            if (baseModuleConfiguration.FirmwareVersions.Count() > 1)
                VersionsHelpViewModel = new ConfigurationFirmwareVersionsComparerViewModel(this, baseModuleConfiguration);

            LoadingEditorVisibility = Visibility.Collapsed;
            LoadingTreeViewVisibility = Visibility.Collapsed;
            // CommunicationView is already assigned here, so the connected-state branch can run.
            FirmWareVersionDisplaySetVisibility();

            // The timer stays idle until a group with refreshing parameters is read while
            // connected.
            refreshParametersTimer = new Timer(RefreshParametersTimerTick, null, Timeout.Infinite, Timeout.Infinite);

            bool isSelected = false;
            // Depth-first search from the root. The flag stops the search at the first group that
            // has direct parameters.
            SelectFirstParameterGroupWithParameters(ParameterGroupViewModel, ref isSelected);
        }

        public Visibility DebuggerModeVisibility
        {
            get
            {
                // Depends only on the ModuleDebugger user right. No change notification is raised
                // for this property.
                if (!Locator.UserRights.Contains(EUserRight.ModuleDebugger)) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Режим отладки модуля.
        /// </summary>
        public bool DebuggerMode
        {
            get { return debuggerMode; }
            set
            {
                debuggerMode = value;

                // The first switch into debug mode creates the debugger view model with the
                // current communicator and the communicator list. Later switches only hand it the
                // currently selected communicator.
                if (debuggerMode)
                {
                    if (ModuleDebuggerViewModel == null)
                        ModuleDebuggerViewModel = new ModuleDebuggerViewModel(() =>
                        {
                        }, CommunicationView.SelectedCommunicator, CommunicationView.Communicators); 
                    else ModuleDebuggerViewModel.UpdateCommunicator(CommunicationView.SelectedCommunicator);
                }
                else
                {
                    // When leaving debug mode, command CanExecute states are requeried and the
                    // communication panel is refreshed.
                    CommandManager.InvalidateRequerySuggested();
                    CommunicationView.UpdateAllView();
                }

                // The debugger view model and both mode visibilities depend on debuggerMode, so
                // all three are raised after every set.
                RaisePropertyChanged("ModuleDebuggerViewModel");
                RaisePropertyChanged("MainModeVisibility");
                RaisePropertyChanged("DebugModeVisibility");
            }
        }


        public Visibility MainModeVisibility
        {
            get { return debuggerMode ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility DebugModeVisibility
        {
            get { return debuggerMode ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Вью-модель представляющая режим отладки модуля.
        /// </summary>
        public ModuleDebuggerViewModel ModuleDebuggerViewModel { get; set; }

        /// <summary>
        /// Текст результата поиска по дереву параметров.
        /// </summary>
        public string SearchResultText { get; private set; }

        /// <summary>
        /// Признак, отображения результата поиска.
        /// </summary>
        public bool SearchResultPopupIsOpened { get; set; }

        /// <summary>
        /// Вью-модель, работающая с коммуникационным протоколом.
        /// </summary>
        public CommunicationViewModel CommunicationView { get; }

        /// <summary>
        /// Отображает выпадающий список версий ПО модуля.
        /// </summary>
        public Visibility FirmWareVersionsVisibility
        {
            get { return firmWareVersionsVisibility; }
            set
            {
                firmWareVersionsVisibility = value;
                RaisePropertyChanged("FirmWareVersionsVisibility");
            }
        }

        public ConfigurationFirmwareVersionsComparerViewModel VersionsHelpViewModel { get; }

        /// <summary>
        /// Источник для выпадающего списка версий ПО модуля.
        /// </summary>
        public IEnumerable<IVersion> FirmWareVersionsSource { get; }

        /// <summary>
        /// Выбранная версия ПО модуля.
        /// </summary>
        public IVersion SelectedFirmWareVersion
        {
            get { return selectedFirmWareVersion; }
            set
            {
                // Assigning the same instance again, or null, is ignored. Rebinding therefore does
                // not rebuild the tree.
                if (ReferenceEquals(selectedFirmWareVersion, value) || value == null) return;
                selectedFirmWareVersion = value;
                RaisePropertyChanged("SelectedFirmWareVersion");

                // Rebuilds the tree from the base layout filtered to this version.
                FilterConfigByFirmWareVersion(selectedFirmWareVersion);
            }
        }

        /// <summary>
        /// Отображение элемента загрузки дерева параметров.
        /// </summary>
        public Visibility LoadingTreeViewVisibility { get; set; }

        /// <summary>
        /// Отображение элемента загрузки содержимого выбранной группы параметров.
        /// </summary>
        public Visibility LoadingEditorVisibility { get; set; }


        /// <summary>
        /// Последние сохраненные параметры.
        /// </summary>
        public List<IParameter> LastSavingParameters { get; set; }

        /// <summary>
        /// Путь к файлу конфигурации.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Команда отмены действия.
        /// </summary>
        public ICommand UndoCommand { get; set; }

        /// <summary>
        /// Команда возврата действия.
        /// </summary>
        public ICommand RedoCommand { get; set; }

        /// <summary>
        /// Команда сохранения конфигурации.
        /// </summary>
        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Команда сохранения конфигурации в отдельный файл.
        /// </summary>
        public ICommand SaveAsCommand { get; set; }
        
        /// <summary>
        /// Команда закрытия конфигурации.
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Команда формирования отчета.
        /// </summary>
        public ICommand ReportCommand { get; private set; }

        /// <summary>
        /// Команда импорта конфигурации.
        /// </summary>
        public ICommand ImportCommand { get; set; }


        /// <summary>
        /// Команда включения фокуса строки поиска.
        /// </summary>
        public ICommand SearchFocusCommand { get; set; }

        /// <summary>
        /// Команда поиска.
        /// </summary>
        public ICommand SearchCommand { get; set; }

        /// <summary>
        /// Команда сброса результатов поиска.
        /// </summary>
        public ICommand ResetSearchCommand { get; set; }

        /// <summary>
        /// Корневая группа параметров.
        /// </summary>
        public DefaultNodeEditorViewModel ParameterGroupViewModel { get; private set; }

        /// <summary>
        /// Графическое отображение корневой группы параметров.
        /// </summary>
        public NodeEditorBase ParameterGroupEditor { get; private set; }

        /// <summary>
        /// Видимость кнопки сброса строки поиска.
        /// </summary>
        public Visibility ResetSearchVisibility
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_searchText)) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Текст поиска.
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;
                RaisePropertyChanged("SearchText");
                RaisePropertyChanged("ResetSearchVisibility");
            }
        }

        /// <summary>
        /// Признак доступности дерева параметров для взаимодействия.
        /// </summary>
        public bool TreeViewEnable
        {
            get { return treeViewEnable; }
            set
            {
                treeViewEnable = value;
                RaisePropertyChanged("TreeViewEnable");
            }
        }

        /// <summary>
        /// Текст отображаемый в панели о происходящих процессах записи/чтения.
        /// </summary>
        public string ReadWriteProgressText
        {
            get { return readWriteProgressText; }
            set
            {
                readWriteProgressText = value;
                RaisePropertyChanged("ReadWriteProgressText");
            }
        }

        /// <summary>
        /// Позиция прогрессбар опросе данных.
        /// </summary>
        public int ReadWriteProgressValue
        {
            get { return readWriteProgressValue; }
            set
            {
                readWriteProgressValue = value;
                RaisePropertyChanged("ReadWriteProgressValue");
            }
        }

        /// <summary>
        /// Признак видимости панели с информацией о происходящих процессах записи/чтения.
        /// </summary>
        public Visibility ReadWritePanelVisibility
        {
            get { return readWritePanelVisibility; }
            set
            {
                readWritePanelVisibility = value;
                RaisePropertyChanged("ReadWritePanelVisibility");
            }
        }

        /// <summary>
        /// Команда копирования значений параметров.
        /// </summary>
        public ICommand CopyCommand { get; set; }

        /// <summary>
        /// Команда вставки значений параметров.
        /// </summary>
        public ICommand PasteCommand { get; set; }

        /// <summary>
        /// Выбранная группа параметров.
        /// </summary>
        public DefaultNodeEditorViewModel SelectedGroup
        {
            get { return selectedGroup; }
            set
            {
                // The value must not be null, because the lines below dereference it.
                selectedGroup = value;
                RaisePropertyChanged("SelectedGroup");

                // Collects the commands of the selected group first, then those of each ancestor
                // up to the root. The nearest group's commands come first in the list given to the
                // communication view.
                var allCommandsList = new List<IModuleCommand>();
                allCommandsList.AddRange(selectedGroup.ParameterGroup.Commands);

                IParameterGroup parentTempGroup = selectedGroup.ParameterGroup.ParentGroup;
                while (parentTempGroup != null)
                {
                    allCommandsList.AddRange(parentTempGroup.Commands);
                    parentTempGroup = parentTempGroup.ParentGroup;
                }

                CommunicationView.UpdateModuleCommands(allCommandsList);
            }
        }

        public Visibility FirmWareModuleVersionComboBoxVisibility
        {
            get { return firmWareModuleVersionComboBoxVisibility; }
            set
            {
                firmWareModuleVersionComboBoxVisibility = value;
                RaisePropertyChanged("FirmWareModuleVersionComboBoxVisibility");
            }
        }

        public string FirmWareCurrentModuleVersionText
        {
            // Leading zeros are trimmed on read, so "0012" shows as "12" and "000" shows as an
            // empty string.
            get { return firmWareCurrentModuleVersionText?.TrimStart('0'); }
            set
            {
                firmWareCurrentModuleVersionText = value;
                RaisePropertyChanged("FirmWareCurrentModuleVersionText");
            }
        }

        public Visibility FirmWareCurrentModuleVersionTextVisibility
        {
            get { return firmWareCurrentModuleVersionTextVisibility; }
            set
            {
                firmWareCurrentModuleVersionTextVisibility = value;
                RaisePropertyChanged("FirmWareCurrentModuleVersionTextVisibility");
            }
        }

        /// <summary>
        /// Конфигурация криного модуля.
        /// </summary>
        public IModuleLayout ModuleConfiguration { get; private set; }

        /// <summary>
        /// Плагин нулевого уровня для внедрения в него окон других модулей.
        /// </summary>
        public IVisualController VisualController
        {
            get { return Locator.VisualController; }
        }

        /// <summary>
        /// Текущий выбранный протокол связи.
        /// </summary>
        public ICommunicator Communicator
        {
            // Null when CommunicationView is null. SelectedCommunicator itself must be set.
            get { return CommunicationView?.SelectedCommunicator.Communicator; }
        }

        /// <summary>
        /// Графический редактор, отображающий параметры.
        /// </summary>
        public IDefaultNodeEditor DefaultNodeEditor { get; set; }

        /// <summary>
        /// Рекурсивно обходит дерево групп и выбирает первую, которая имеет параметры.
        /// </summary>
        private static void SelectFirstParameterGroupWithParameters(DefaultNodeEditorViewModel parameterGroup, ref bool isSelected)
        {
            // Once isSelected is true, all remaining calls in the recursion return immediately.
            if (parameterGroup == null || isSelected) return;
            if (parameterGroup.ParameterViewModels.Count > 0)
            {
                // When the parent shows its children as a table, the parent is selected instead,
                // so the parameters appear inside that table.
                if (parameterGroup.ParentParameterGroupViewModel?.IsEnableTable == true)
                    parameterGroup.ParentParameterGroupViewModel.IsSelected = true;
                else
                    parameterGroup.IsSelected = true;

                isSelected = true;
            }
            else
            {
                // A group without direct parameters hands the search to its children in order.
                foreach (DefaultNodeEditorViewModel childViewModel in parameterGroup.ParameterGroupViewModels) 
                    SelectFirstParameterGroupWithParameters(childViewModel, ref isSelected);
            }
        }

        /// <summary>
        /// Метод по истечению времени авторефреша обновляет редиуемые в текущий момент параметры выбранной группы.
        /// </summary>
        private void RefreshParametersTimerTick(object o)
        {
            // Runs on a thread-pool thread every RefreshPeriod. The lock keeps consecutive ticks
            // from overlapping.
            lock (refreshLock)
            {
                if (SelectedGroup != null)
                {
                    var isEnableTable = SelectedGroup.ParameterGroup.IsEnableTable();

                    // A refreshing group is reread as a whole. Otherwise only the refreshing
                    // parameters are read: from all descendants when the group is shown as a
                    // table, or from its direct parameters when it is not.
                    if (SelectedGroup.ParameterGroup.IsRefreshing)
                    {
                        CommunicationView.ReadGroup(SelectedGroup, false, !isEnableTable, false, false);
                    }
                    else
                    {
                        CommunicationView.ReadParameters(isEnableTable ? SelectedGroup.GetAllParameterViewModels(true).FindAll(x => x.Parameter.IsRefreshing) : SelectedGroup.ParameterViewModels.FindAll(x => x.Parameter.IsRefreshing), false, false, false);
                    }
                    
                    // Editor refresh errors are shown as an error message instead of escaping. An
                    // unhandled exception in a timer callback would end the process.
                    try
                    {
                        ParameterGroupEditor.RefreshRefreshingParameters();
                    }
                    catch (Exception ex)
                    {
                        Locator.VisualController.ShowInfoMessage(new InfoMessageData(ex.Message, EInfoMessageType.Error));
                    }
                }
                else refreshParametersTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Three display states: connected shows the module's version text in place of the combo
        /// box; offline with versions shows the combo box; no versions hides the whole version
        /// area. Hidden keeps the combo box's layout space, while Collapsed removes it.
        /// </summary>
        public void FirmWareVersionDisplaySetVisibility()
        {
            if (CommunicationView != null && CommunicationView.SelectedCommunicator.Communicator.IsConnected)
            {
                FirmWareVersionsVisibility = Visibility.Visible;
                FirmWareModuleVersionComboBoxVisibility = Visibility.Hidden;
                FirmWareCurrentModuleVersionTextVisibility = Visibility.Visible;
            }
            else if (baseModuleConfiguration.FirmwareVersions != null && baseModuleConfiguration.FirmwareVersions.Any())
            {
                FirmWareCurrentModuleVersionTextVisibility = Visibility.Collapsed;
                FirmWareVersionsVisibility = Visibility.Visible;
                FirmWareModuleVersionComboBoxVisibility = Visibility.Visible;
            }
            else
            {
                FirmWareVersionsVisibility = Visibility.Collapsed;
                FirmWareModuleVersionComboBoxVisibility = Visibility.Hidden;
                FirmWareCurrentModuleVersionTextVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Инвициализация команд интерфейса.
        /// </summary>
        private void InitializeCommands()
        {
            // Copy and paste act on the selected group. They do nothing when no group is selected.
            CopyCommand = new RelayCommand(() =>
            {
                SelectedGroup?.CopyParameterValuesCommand.Execute(null);
            });

            PasteCommand = new RelayCommand(() =>
            {
                SelectedGroup?.PasteParameterValuesCommand.Execute(null);
            });

            CloseCommand = new RelayCommand(() => _close());

            // The CanExecute checks keep Pop from running on an empty stack through the command. A
            // command undone here becomes available to Redo.
            UndoCommand = new RelayCommand(() =>
            {
                ISimpleCommand command = undoCommandsStack.Pop();
                command.Undo();
                redoCommandsStack.Push(command);
            }, () => undoCommandsStack.Count > 0);

            RedoCommand = new RelayCommand(() =>
            {
                ISimpleCommand command = redoCommandsStack.Pop();
                command.Redo();
                undoCommandsStack.Push(command);
            }, () => redoCommandsStack.Count > 0);

            // Saves in place only when a file is named and some snapshot value differs. Otherwise
            // Save As opens, so a named file with no changes also goes to the dialog. After
            // saving, the callback refreshes the snapshot and the file name.
            SaveCommand = new RelayCommand(() =>
            {
                if (IsRequiredSaveConfigurationToExistFile())
                    XmlConfigurationsStorage.SaveToFile(FileName, ModuleConfiguration,
                        (info) => UpdateLastSavedParameters(info.FileName));
                else
                    XmlConfigurationsStorage.SaveAs(ModuleConfiguration, (info) => UpdateLastSavedParameters(info.FileName));
            }, () => enableSaveCommand);

            SaveAsCommand = new RelayCommand(() => XmlConfigurationsStorage.SaveAs(ModuleConfiguration, (info) =>
            {
                UpdateLastSavedParameters(info.FileName);
            }));

            ReportCommand = new RelayCommand(() =>
            {
                // Without report groups the user is told so, and no dialog is shown.
                if (ModuleConfiguration.ReportGroups == null || !ModuleConfiguration.ReportGroups.Any())
                {
                    Locator.VisualController.ShowMessageBox(
                        "В данной конфигурации не предусмотрены группы параметров для отчета", MessageBoxButton.OK,
                        MessageBoxIcon.Asterisk);
                    return;
                }

                var saveFileDialog = new SaveFileDialog
                {
                    Title = Resources.ModuleLayoutViewModel_SaveReportAs,
                    CheckPathExists = true,
                    RestoreDirectory = true,
                };


                // The configuration's path without its extension is offered as the report name, so
                // "C:\cfg\pump.modbcf" becomes "C:\cfg\pump". Without a file name, the last report
                // folder is used as the starting directory.
                if (!string.IsNullOrEmpty(FileName))
                    saveFileDialog.FileName = FileName.Replace(new FileInfo(FileName).Extension, "");
                else if (!string.IsNullOrEmpty(Settings.Default.LastReportDirFullName))
                {
                    saveFileDialog.InitialDirectory =  Settings.Default.LastReportDirFullName;
                    if (!string.IsNullOrEmpty(FileName) && File.Exists(FileName))
                        saveFileDialog.FileName = new FileInfo(FileName).Name;
                }

                saveFileDialog.Filter = @"PDF files (*.pdf)|*.pdf";
                saveFileDialog.AddExtension = true;
                saveFileDialog.DefaultExt = "pdf";

                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                    return;


                // Before the report is built, each report parameter's CurrentValueString is set to
                // the display value of its tree view model, matched by TagsPath and Name.
                // Parameters with no match or a null CurrentValue keep their string.
                foreach (IParameterGroup reportGroup in ModuleConfiguration.ReportGroups)
                {
                    foreach (IParameter param in reportGroup.GetAllParametersFromParameterGroup())
                    {
                        ParameterViewModel parameterViewModel = ParameterGroupViewModel.GetAllParameterViewModels(false).Find(x => x.Parameter.TagsPath == param.TagsPath && x.Parameter.Name == param.Name);
                        if (parameterViewModel != null && param.CurrentValue != null)  
                            param.CurrentValueString = parameterViewModel.ValueEditor.ReportValue;
                    }
                }

                // The report dialog receives the current, possibly filtered, configuration and the
                // chosen PDF path.
                Locator.VisualController.ShowDialog(new ReportDialogViewModel(ModuleConfiguration, saveFileDialog.FileName));
            });

            ImportCommand = new RelayCommand(() =>
            {
                // When the existing file has unsaved changes, a Yes/No question comes first, and
                // only Yes imports. In all other cases the import starts directly.
                if (IsRequiredSaveConfigurationToExistFile())
                    Locator.VisualController.ShowMessageBox(String.Format(Resources.ModuleLayoutViewModel_ImportWithoutSaveSettings, FileName), MessageBoxButton.YesNo, MessageBoxIcon.Question, (dr) =>
                    {
                        if (dr == DialogResult.Yes) Import();
                    });
                else Import() ;
            });

            SearchFocusCommand = new RelayCommand<TextBox>(tb => tb.Focus());
            SearchCommand = new RelayCommand(() =>
            {
                int match = 0;
                // The first pass clears every mark. A blank search therefore just clears the marks
                // and returns. The clearing pass never changes match.
                MarkMatchedTextInParametersOfGroup(null, ParameterGroupViewModel, ref match);

                if (string.IsNullOrWhiteSpace(_searchText)) return;
                
                // Both the text and the compared names are lowercased, so matching ignores case.
                var searchText = _searchText.ToLower();
                MarkMatchedTextInParametersOfGroup(searchText, ParameterGroupViewModel, ref match);

                var foundText = Resources.ModuleLayoutViewModel_Found;
                var notFoundText = Resources.ModuleLayoutViewModel_MatchesNotFound;
                // Three matches, for example, fill the Found text with 3. Zero matches give the
                // not-found text.
                SearchResultText = match > 0 ? String.Format(foundText, match) : notFoundText;

             
                RaisePropertyChanged("SearchResultText");

                SearchResultPopupIsOpened = true;
                RaisePropertyChanged("SearchResultPopupIsOpened");

                // The result popup closes after about one second, on the UI dispatcher.
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(1000);
                    Locator.VisualController.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SearchResultPopupIsOpened = false;
                        RaisePropertyChanged("SearchResultPopupIsOpened");
                    }));
                });
            });
            // Clears the text and all marks without showing a result popup.
            ResetSearchCommand = new RelayCommand(() =>
            {
                SearchText = string.Empty;
                int match = 0;
                MarkMatchedTextInParametersOfGroup(null, ParameterGroupViewModel, ref match);
            });
        }

        private void Import()
        {
            // Several files can be chosen, and each is imported into the base layout in turn.
            var openFileDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                Title = String.Format(Resources.ModuleLayoutViewModel_Import, baseModuleConfiguration.ModuleInfo.Name),
                Filter = @"Module configurator files (*.modbcf)|*.modbcf|Old module configurator files (*.modcfg)|*.modcfg",
                InitialDirectory = Settings.Default.LastLoadDir,
                Multiselect = true
            };

            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return;

            foreach (string importedFileName in openFileDialog.FileNames)
            {
                XmlConfigurationsStorage.ImportToConfiguration(baseModuleConfiguration, importedFileName, () =>
                {
                    // The tree is rebuilt after each import: unfiltered when no version is
                    // selected, otherwise refiltered with the selected version so the new values
                    // show.
                    if (selectedFirmWareVersion == null)
                    {
                        ParameterGroupViewModel = new DefaultNodeEditorViewModel(baseModuleConfiguration.ParametersGroup, AddCommand, this);
                        RaisePropertyChanged("ParameterGroupViewModel");
                    }
                    else FilterConfigByFirmWareVersion(selectedFirmWareVersion);

                    // Only the first callback to run while no file name is set names the
                    // configuration and records it in the recent list. Later imports leave
                    // FileName unchanged.
                    if (FileName != null) return;
                    FileName = importedFileName;

                    Locator.RecentConfigurationsStorage.AddItemLogFileInHistory(new RecentConfigurationInfo(Locator.RecentConfigurationsStorage.RemoveItem)
                    {
                        FileName = importedFileName,
                        DateTime = DateTime.Now,
                        ModuleName = baseModuleConfiguration.ModuleInfo.Name
                    });
                });
            }
        }

        /// <summary>
        /// Обновить сохраненные параметры.
        /// </summary>
        private void UpdateLastSavedParameters()
        {
            // The snapshot holds clones of parameters that are not refreshing and whose register
            // is neither read-only nor write-only. Only those are compared when checking for
            // unsaved changes.
            LastSavingParameters.Clear();

            // Each parameter is cast to ICloneable, so every parameter in the list must implement
            // it.
            foreach (ICloneable parameter in ParameterGroupViewModel.ParameterGroup.GetAllParametersFromParameterGroup().FindAll(x => !x.IsRefreshing && x.Register.AccessMode != ERegisterAccessMode.ReadOnly && x.Register.AccessMode != ERegisterAccessMode.WriteOnly))
                LastSavingParameters.Add((IParameter) parameter.Clone());
        }

        /// <summary>
        /// Обновить сохраненные параметры
        /// </summary>
        /// <param name="filePath"></param>
        public void UpdateLastSavedParameters(string filePath)
        {
            // Runs after a save succeeds. It refreshes the snapshot, takes the saved path as
            // FileName, records it in recent history and shows a confirmation message.
            UpdateLastSavedParameters();
            FileName = filePath;

            Locator.RecentConfigurationsStorage.AddItemLogFileInHistory(new RecentConfigurationInfo(Locator.RecentConfigurationsStorage.RemoveItem)
            {
                FileName = filePath,
                DateTime = DateTime.Now,
                ModuleName = baseModuleConfiguration.ModuleInfo.Name
            });

            Locator.VisualController.ShowInfoMessage(new InfoMessageData(Resources.ModuleLayoutViewModel_SettingsSaved,
                EInfoMessageType.Info));
        }

        /// <summary>
        /// Фильтрует параметры по версии ПО.
        /// </summary>
        public void FilterConfigByFirmWareVersion(IVersion version)
        {
            // A null version leaves the current tree as it is.
            if (version == null) return;
            lastSelectedParameterGroup = SelectedGroup;

            // Each filter starts from the base layout, so filtering by one version after another
            // never compounds.
            ModuleConfiguration = baseModuleConfiguration.FilterByFirmwareVersion(version);
            ParameterGroupViewModel = new DefaultNodeEditorViewModel(ModuleConfiguration.ParametersGroup, AddCommand, this);

            // Raised through the application dispatcher because this method can also run from
            // import callbacks.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                RaisePropertyChanged("ParameterGroupViewModel");
            }));

            if (lastSelectedParameterGroup != null)
            {
                // The previous selection is found again by TagsPath in the new tree and selected
                // on the UI thread. With no match, nothing is selected, and the old view model
                // stays in lastSelectedParameterGroup.
                DefaultNodeEditorViewModel foundGroup = ParameterGroupViewModel.GetAllGroupViewModels().Find(x => x.ParameterGroup.TagsPath == lastSelectedParameterGroup.ParameterGroup.TagsPath);
                if (foundGroup != null)
                {
                    lastSelectedParameterGroup = foundGroup;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foundGroup.IsSelected = true;
                    }));
                }
            }
        }

        /// <summary>
        /// Требуется ли сохранение конфигурации в новый файл.
        /// </summary>
        public bool IsRequiredSaveConfigurationToNewFile()
        {
            // True only when no file is named and at least one parameter has a set value.
            return string.IsNullOrEmpty(FileName) && ParameterGroupViewModel.ParameterGroup.HasParametersWithSetValue();
        }

        /// <summary>
        /// Требуется ли сохранение конфигурации в существующий файл.
        /// </summary>
        public bool IsRequiredSaveConfigurationToExistFile()
        {
            // Needs both a file name and a non-empty snapshot. The first current parameter whose
            // value differs from its snapshot entry with the same TagsPath returns true.
            if (!string.IsNullOrEmpty(FileName) && LastSavingParameters.Count > 0)
            {
                List<IParameter> parameters = ParameterGroupViewModel.ParameterGroup.GetAllParametersFromParameterGroup();

                foreach (IParameter lastSavingParameter in LastSavingParameters)
                {
                    // Parameters left out of the snapshot never count as changed, nor do snapshot
                    // entries with no current parameter.
                    if (parameters.Find(x => x.TagsPath == lastSavingParameter.TagsPath && !IsEqualObjectValues(x.CurrentValue, lastSavingParameter.CurrentValue)) != null)
                        return true;
                }
            }

            return false;
        }

        private static bool IsEqualObjectValues(object value1, object value2)
        {
            // Two nulls are equal. The next line returns false when exactly one side is null.
            if (value1 == null && value2 == null) return true;
            if (value1 != null && value2 == null || value1 == null) return false;

            // Boxed value types are compared with Equals, so an int 1 and a long 1 are unequal. A
            // value type against a non-value type is also unequal.
            var v2 = value2 as ValueType;
            var v1 = value1 as ValueType;
            if (v1 != null)
                return v1.Equals(v2);

            if (v2 != null) return false;

            // Strings are compared with ordinal ==.
            var s2 = value2 as string;
            var s1 = value1 as string;
            // ReSharper disable once PossibleNullReferenceException
            if (s1 != null)
                return s1 == s2;

            if (s2 != null) return false;

            // Arrays are equal when they have the same length and each pair of elements is equal
            // under object.Equals. Nested arrays therefore compare by reference. Any other
            // reference type yields false.
            var array2 = value2 as Array;
            var array1 = value1 as Array;
            if (array1 != null)
            {
                if (array2 == null || array1.Length != array2.Length)
                    return false;

                for (int i = 0; i < array1.Length; i++)
                    if (!Equals(array1.GetValue(i), array2.GetValue(i))) return false;

                return true;
            }
            return false;
        }

        internal void SetEditor(DefaultNodeEditorViewModel defaultEditor)
        {
            // Each selection's editor is set up after the previous one's, so quick selections
            // neither share the cache at once nor leave an earlier group's editor shown last.
            setEditorTask = setEditorTask.ContinueWith(t =>
            {
                // Precedence: a cached editor first, then a table editor for table groups, then
                // the default editor when no plugin is named, then a plugin created by name. A
                // plugin that cannot be found is reported and replaced by the default editor.
                var editorPluginName = defaultEditor.ParameterGroup.GuiPluginName;
                // Editors are cached by the group's default editor, so selecting the same group
                // again reuses its editor (default, table or plugin) and does not create a new one.
                existEditors.TryGetValue(defaultEditor, out NodeEditorBase foundNodeEditor);

                if (foundNodeEditor != null)
                    ParameterGroupEditor = foundNodeEditor;
                else
                {
                    if (defaultEditor.IsEnableTable) ParameterGroupEditor = new TableNodeEditorViewModel(defaultEditor);
                    else if (string.IsNullOrEmpty(editorPluginName))
                        ParameterGroupEditor = defaultEditor;
                    else
                    {
                        var nodeEditor = PluginHost.GetNewPluginInstanceByName<NodeEditorBase>(editorPluginName);
                        if (nodeEditor != null)
                            ParameterGroupEditor = nodeEditor;
                        else
                        {
                            Locator.VisualController.ShowInfoMessage(new InfoMessageData(
                                string.Format(Resources.ModuleLayoutViewModel_PlaginNotFound, editorPluginName),
                                EInfoMessageType.Error));
                            ParameterGroupEditor = defaultEditor;
                        }
                    }

                    // Host and parameters are given only when an editor is first created. A cached
                    // editor keeps the parameters it received then.
                    ParameterGroupEditor.SetHost(this);
                    ParameterGroupEditor.SetParameters(defaultEditor.ParameterGroup.Parameters);

                    existEditors[defaultEditor] = ParameterGroupEditor;
                }


                // The continuation may run off the UI thread, so the change notification goes
                // through the dispatcher.
                Locator.VisualController.Dispatcher.Invoke(new Action(() => RaisePropertyChanged("ParameterGroupEditor")));

                // When connected, values are read from the module. When offline, the editor just
                // redraws from values in memory, and any error becomes a message. ContinueWith
                // runs regardless of the previous step's outcome, so one failure does not block
                // later selections.
                if (CommunicationView.IsConnected)
                {
                    ReadCurrentParametersOrStartCircleReading(defaultEditor);
                }
                else
                {
                    try
                    {
                        ParameterGroupEditor.Refresh();
                    }
                    catch (Exception ex)
                    {
                        Locator.VisualController.ShowInfoMessage(new InfoMessageData(ex.Message, EInfoMessageType.Error));
                    }
                }
            });
        }

        /// <summary>
        /// По очереди запускает чтение параметров или кольцевое чтение
        /// </summary>
        /// <param name="parameterGroupViewModel"></param>
        public void ReadCurrentParametersOrStartCircleReading(DefaultNodeEditorViewModel parameterGroupViewModel)
        {
            // Three cases. A refreshing group starts the timer at once with a period of
            // RefreshPeriod milliseconds. A group with only some refreshing parameters reads the
            // others once, then starts the timer. Otherwise the timer stops and the group is read
            // once.
            if (parameterGroupViewModel.ParameterGroup.IsRefreshing)
                refreshParametersTimer.Change(0, baseModuleConfiguration.RefreshPeriod);
            else if (!parameterGroupViewModel.ParameterGroup.IsRefreshing &&
                     parameterGroupViewModel.ParameterViewModels.Exists(x => x.Parameter.IsRefreshing))
            {
                CommunicationView.ReadParameters(
                    parameterGroupViewModel.ParameterViewModels.FindAll(x => !x.Parameter.IsRefreshing), true, true, false);
                refreshParametersTimer.Change(0, baseModuleConfiguration.RefreshPeriod);
            }
            else
            {
                StopRefreshParameters();
                CommunicationView.ReadGroup(parameterGroupViewModel, true, !parameterGroupViewModel.IsEnableTable, true, false);
            }
        }

        /// <summary>
        /// Остановить автоматическое обновление параметров
        /// </summary>
        public void StopRefreshParameters()
        {
            refreshParametersTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Добавить команду в историю действий.
        /// </summary>
        /// <param name="command">Команда которая добавляется в историю действий.</param>
        public void AddCommand(ISimpleCommand command)
        {
            // A new action clears the redo history, so Redo works only right after an Undo.
            undoCommandsStack.Push(command);
            redoCommandsStack.Clear();
        }

        private void MarkMatchedTextInParametersOfGroup(string text, DefaultNodeEditorViewModel groupViewModel,
            ref int resultSum)
        {
            // Blank text clears the marks on this group, its parameters and all descendants, and
            // leaves resultSum unchanged.
            if (string.IsNullOrWhiteSpace(text))
            {
                groupViewModel.IsFoundTextMatched = false;
                groupViewModel.IsContainsParametersWithFoundTextMatched = false;
                groupViewModel.ParameterViewModels.ForEach(x => x.IsFoundTextMatched = false);

                foreach (DefaultNodeEditorViewModel childGroupViewModel in groupViewModel.ParameterGroupViewModels)
                    MarkMatchedTextInParametersOfGroup(text, childGroupViewModel, ref resultSum);
            }
            else
            {
                // The caller must pass lowercased text. A group matches on its name or tag, and a
                // parameter on its name, tag or address. Each match adds one, so a group and one
                // of its parameters matching the same text count as two.
                if (groupViewModel.ParameterGroup.Name.ToLower().Contains(text) ||
                    groupViewModel.ParameterGroup.Tag != null && groupViewModel.ParameterGroup.Tag.ToLower().Contains(text))
                {
                    groupViewModel.IsFoundTextMatched = true;
                    resultSum += 1;
                }

                foreach (ParameterViewModel parameterViewModel in groupViewModel.ParameterViewModels)
                    if (parameterViewModel.Name.ToLower().Contains(text) ||
                        parameterViewModel.Parameter.Tag != null && parameterViewModel.Parameter.Tag.ToLower().Contains(text) ||
                        parameterViewModel.Address.ToLower().Contains(text))
                    {
                        parameterViewModel.IsFoundTextMatched = true;
                        resultSum += 1;
                    }

                foreach (DefaultNodeEditorViewModel childGroupViewModel in groupViewModel.ParameterGroupViewModels)
                    MarkMatchedTextInParametersOfGroup(text, childGroupViewModel, ref resultSum);
            }
        }

        /// <summary>
        /// Уничтожит объект VM потенциально высвободив контролируемые ресурсы
        /// </summary>
        public void Dispose()
        {
            // The timer is stopped first, so no tick uses the communication view after it is
            // disposed.
            StopRefreshParameters();
            CommunicationView.Dispose();
        }

        public void OpenCommunication(ICommunicationInfo communicationInfo)
        {
            // The communicator is looked up by name. When none matches, nothing happens; otherwise
            // its widget is initialized from the saved info, it is selected, and a connection is
            // opened.
            var communicator =
                CommunicationView.Communicators.Find(
                    x => x.Name == communicationInfo.CommunicatorName);

            if (communicator == null)
                return;

            CommunicatorWidgetBase.InitializeCommunicatorWidget(communicator, communicationInfo);
            CommunicationView.SelectedCommunicator = communicator;
            CommunicationView.ConnectCommand.Execute(null);
        }
    }
}
