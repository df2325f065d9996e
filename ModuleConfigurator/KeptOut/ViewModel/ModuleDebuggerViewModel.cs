/*
 * Runs a debugger window that reads and writes a list of module registers, built by the user,
 * through one selected communicator, and plots the values it reads. The constructor takes one of
 * two routes. It either uses a communicator handed in by a caller (partial mode, with connection
 * settings locked) or loads every communicator plugin and restores the one last used, and then it
 * wires the commands for rows, reads, writes and export. A read or write copies the Data rows into
 * a register list and passes it to the communicator's asynchronous BeginRead or BeginWrite. When
 * the request completes or fails, the work goes back through the UI dispatcher to reset progress,
 * clear the shared busy flag and redraw the linear or histogram plot. Connection events from the
 * communicator switch the connect and disconnect buttons, and a disconnect stops cyclic reading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Forms;
using NLog;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.Plugins;
using ModuleConfigurator.Properties;
using ModuleConfigurator.XmlModuleConfigurationsProviderDataTypes.DataTypes;
using OxyPlot;
using OxyPlot.Axes;

using OxyPlot.Series;
using Timer = System.Threading.Timer;
using MessageBox = System.Windows.MessageBox;
// ReSharper disable ExplicitCallerInfoArgument

namespace ModuleConfigurator.ViewModel
{
    public class ModuleDebuggerViewModel : ViewModelBase
    {        
        /// <summary>
        /// Decides what the Read command does: true starts the periodic timer, false does a single
        /// read with a progress bar.
        /// </summary>
        private bool isCyclicRead;
        private readonly List<CommunicatorWidgetBase> communicators;
        private bool isGraphView;
        /// <summary>
        /// Set only when the caller passes in a communicator. It hides the close button, removes
        /// the border, keeps connection settings disabled, and skips log registration and the error
        /// and state message subscriptions.
        /// </summary>
        private readonly bool isPartialDebuggerMode;
        private bool isLinearPlotChecked;
        private bool isHistogramPlotChecked;
        /// <summary>
        /// Multiplier from row index to X coordinate in the linear plot. The histogram ignores it.
        /// </summary>
        private double scaleX;
        /// <summary>
        /// Hex text without a "0x" prefix. AddDataCommand parses it as the start address of new
        /// rows.
        /// </summary>
        private string dataAddress;
        /// <summary>
        /// Number of consecutive rows one AddDataCommand call appends.
        /// </summary>
        private uint dataAmount;
        /// <summary>
        /// Busy flag read by the CanExecute of the read, write, command-write and export commands.
        /// It is set when an operation starts and cleared on completion or error, by Stop, or on
        /// disconnect. The UI thread and dispatcher callbacks both touch it.
        /// </summary>
        private volatile bool isReadOrWriteNow;
        private int readWriteProgress;
        private CommunicatorWidgetBase selectedCommunicator;
        /// <summary>
        /// Tracks which tab is active. Its setter swaps ConnectionTools between the analysis and
        /// the debugger toolbars.
        /// </summary>
        private bool isSelectedParameterAnalysis;

        /// <summary>
        /// Order matters in the constructor: PlotModel and Data must exist before
        /// IsLinearPlotChecked triggers a graph build. StopCyclicReadCommand must exist before the
        /// partial-mode ConnectionChanged call executes it. ParameterAnalysisViewModel is only
        /// created after the first rows, whose analysis callback uses it, are added.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ModuleDebuggerViewModel(Action close, CommunicatorWidgetBase selectedCommunicator = null, List<CommunicatorWidgetBase> communicatorsSource = null)
        {
            // The partial-mode flag is set before SelectedCommunicator, so the setter subscribes
            // only to ConnectionChanged and registers no logger. communicatorsSource is stored as
            // given and may be null.
            if (selectedCommunicator != null)
            {
                communicators = communicatorsSource;
                isPartialDebuggerMode = true;
                SelectedCommunicator = selectedCommunicator;
            }
            else
            {
                // Creates fresh plugin instances for this window and puts each one in module
                // display mode.
                communicators = PluginHost.GetNewPluginInstancesByType<CommunicatorWidgetBase>();
                communicators.ForEach(x => x.DisplayMode = ECommunicatorWidgetMode.Modules);
                if (!string.IsNullOrEmpty(Settings.Default.LastCommunicatorName))
                {
                    // Restores the communicator whose Title exactly matches the saved name. If
                    // none matches, the fallback below is used.
                    var lastCommunicator = communicators.Find(x => x.Title == Settings.Default.LastCommunicatorName);
                    if (lastCommunicator != null)
                    {
                        SelectedCommunicator = lastCommunicator;
                    }
                }
                // "this." is needed because the constructor parameter of the same name shadows the
                // field. With no plugins at all the field stays null, and ConnectCommand's
                // CanExecute stays false.
                if (this.selectedCommunicator == null && communicators.Count > 0)
                {
                    SelectedCommunicator = communicators[0];
                }                
            }

            scaleX = 1;
            CloseButtonVisibility = isPartialDebuggerMode ? Visibility.Collapsed : Visibility.Visible;
            MainBorderThickness = isPartialDebuggerMode ? new Thickness(0) : new Thickness(1);
            CommunicatorSettingsEnable = !isPartialDebuggerMode;

            // Created stopped (due time and period both Infinite). It is referenced only by the
            // read and stop command lambdas, which start and stop it.
            var cyclicReadTimer = new Timer(CyclicRead, null, Timeout.Infinite,  Timeout.Infinite);

            PlotModel = new PlotModel();
            Data = new ObservableCollection<DebugRegisterViewModel>();

            CloseCommand = new RelayCommand(close);

            // Shows the connecting indicator and starts an asynchronous connect. A successful
            // connect is reported through the ConnectionChanged event, not through this callback.
            ConnectCommand = new RelayCommand(() =>
            {
                ConnectingProcessVisibility = Visibility.Visible;
                RaisePropertyChanged("ConnectingProcessVisibility");
                this.selectedCommunicator.Communicator.BeginConnect(() => 
                {
                    // If the connect attempt ended still disconnected, the disconnected-state
                    // handler runs by hand to hide the indicator and restore the Connect button.
                    if (!this.selectedCommunicator.Communicator.IsConnected)
                    {
                        Communicator_ConnectionChanged(null, new CommunicatorConnectionChangedEventArgs(false));
                    }
                });
            }, () => SelectedCommunicator != null);
            DisconnectCommand = new RelayCommand(() => this.selectedCommunicator.Communicator.Disconnect());

            AddDataCommand = new RelayCommand(() =>
                                                  {
                                                      // Each row's address is the parsed start plus i
                                                      // times the byte length of the chosen type. For a
                                                      // 2-byte type, "0010" and an amount of 3 give
                                                      // addresses 0x10, 0x12 and 0x14. ushort.Parse with
                                                      // AllowHexSpecifier rejects a "0x" prefix and any
                                                      // value above FFFF.
                                                      for (int i = 0; i < DataAmount; i++)
                                                      {                                                          
                                                          long startaddress = ushort.Parse(DataAddress, NumberStyles.AllowHexSpecifier) + new DataType(SelectedDataType.Item2).GetByteLength() * i;                                                          
                                                          // Each row receives a callback that removes it from
                                                          // Data and a callback that sends its address and
                                                          // type to parameter analysis.
                                                          Data.Add(new DebugRegisterViewModel(r => Data.Remove(r), (int)startaddress, SelectedDataType.Item2, SentParameterToAnalysis));
                                                      }
                                                  });
            ClearDataCommand = new RelayCommand(() => Data.Clear());

            // Default period of one second between cyclic reads.
            CyclicReadPeriodSec = 1;
            StopBtnVisibility = Visibility.Collapsed;
            ReadWriteProgressVisibility = Visibility.Collapsed;

            ReadDataCommand = new RelayCommand(() =>
                                                   {
                                                       // The busy flag is set for both paths. In cyclic
                                                       // mode it stays set until Stop or a disconnect
                                                       // clears it, so write and export stay disabled while
                                                       // polling.
                                                       isReadOrWriteNow = true;
                                                       if (IsCyclicRead)
                                                       {
                                                           StopBtnVisibility = Visibility.Visible;
                                                           ReadBtnVisibility = Visibility.Collapsed;
                                                           RaisePropertyChanged("StopBtnVisibility");
                                                           RaisePropertyChanged("ReadBtnVisibility");

                                                           // Starts at once and repeats every period converted
                                                           // to milliseconds. For example, 1.5 s gives 1500 ms.
                                                           // Convert.ToInt32 rounds halves to even, and a
                                                           // period of 0 makes the timer fire only once.
                                                           cyclicReadTimer.Change(0, Convert.ToInt32(CyclicReadPeriodSec * 1000));
                                                       }
                                                       else
                                                       {
                                                           BeginReadOrWriteWithProgress(true);                                                           
                                                       }
                                                   }, () => this.selectedCommunicator != null && this.selectedCommunicator.Communicator.IsConnected && !isReadOrWriteNow);

            StopCyclicReadCommand = new RelayCommand(() =>
                                                         {
                                                             // Timeout.Infinite for both stops the timer
                                                             // and also cancels any pending tick.
                                                             cyclicReadTimer.Change(Timeout.Infinite, Timeout.Infinite);
                                                             StopBtnVisibility = Visibility.Collapsed;
                                                             ReadBtnVisibility = Visibility.Visible;
                                                             RaisePropertyChanged("StopBtnVisibility");
                                                             RaisePropertyChanged("ReadBtnVisibility");

                                                             // Clearing the flag lets the read, write and export
                                                             // commands become executable again.
                                                             isReadOrWriteNow = false;
                                                         });

            WriteDataCommand = new RelayCommand(() =>
                                                    {
                                                        isReadOrWriteNow = true;
                                                        // Plain write: isCommand stays false.
                                                        BeginReadOrWriteWithProgress(false);
                                                    }, () => this.selectedCommunicator != null && this.selectedCommunicator.Communicator.IsConnected && !isReadOrWriteNow);

            WriteCommandDataCommand = new RelayCommand(() =>
            {
                isReadOrWriteNow = true;
                // Same write path as WriteDataCommand, but passes isCommand = true on to the
                // communicator's BeginWrite.
                BeginReadOrWriteWithProgress(false, true);
            }, () => this.selectedCommunicator != null && this.selectedCommunicator.Communicator.IsConnected && !isReadOrWriteNow);

            ExportToCSVCommand = new RelayCommand(() =>
                                                      {
                                                          // With no rows there is nothing to export, so the
                                                          // user gets a message instead of an empty file.
                                                          if (Data == null || Data.Count == 0)
                                                          {
                                                              MessageBox.Show("Нет данных для выгрузки");
                                                              return;
                                                          }

                                                          // Uses the Windows Forms dialog, whose ShowDialog
                                                          // returns a DialogResult, not a nullable bool as
                                                          // WPF's does.
                                                          var sfd = new SaveFileDialog()
                                                                        {
                                                                            AddExtension = true,
                                                                            CheckPathExists = true,
                                                                            RestoreDirectory = true,
                                                                            DefaultExt = ".csv"                                                                            
                                                                        };
                                                          if (sfd.ShowDialog() == DialogResult.OK)
                                                          {                                                              
                                                              var csv = new CsvExport();

                                                              // One CSV row per register. Address is four-digit
                                                              // hex (26 becomes "0x001A"), Number is 1-based and
                                                              // Value is the row's current value.
                                                              for (var i = 0; i < Data.Count; i++ )
                                                              {
                                                                  csv.AddRow();                                                                                                                                    
                                                                  csv["Address"] = "0x" + Data[i].Register.Address.ToString("X4");
                                                                  csv["Number"] = i + 1;
                                                                  csv["Value"] = Data[i].Value;
                                                                  
                                                              }
                                                              // A write failure or a failure to open the file is
                                                              // shown to the user instead of being thrown.
                                                              // Process.Start opens the saved file with the
                                                              // program tied to its extension.
                                                              try
                                                              {
                                                                  csv.ExportToFile(sfd.FileName);
                                                                  Process.Start(sfd.FileName);
                                                              }
                                                              catch (Exception ex)
                                                              {
                                                                  MessageBox.Show(ex.Message);
                                                              }                                                              
                                                          }
                                                          
                                                      }, () => !isReadOrWriteNow);
            //GUI defaults
            ConnectVisibility = Visibility.Visible;
            DisconnectVisibility = Visibility.Collapsed;
            ConnectingProcessVisibility = Visibility.Collapsed;

            // Starting state: five rows of the first data type from address 0000, single-shot
            // reading and the linear plot.
            DataAddress = "0000";
            DataAmount = 5;
            // DataTypeSource must have at least one entry, or ElementAt(0) throws.
            SelectedDataType = DataTypeSource.ElementAt(0);
            IsCyclicRead = false;
            // This setter already builds an empty linear graph, which is why PlotModel and Data
            // are created above it.
            IsLinearPlotChecked = true;
            // Runs the add command once so the grid opens with DataAmount rows from DataAddress.
            AddDataCommand.Execute(null);

            if (isPartialDebuggerMode)
            {
                // In partial mode the communicator may already be connected, and no
                // ConnectionChanged event will arrive for that. The handler is called once to
                // bring the buttons in line with its current state.
                Communicator_ConnectionChanged(null,
                                               new CommunicatorConnectionChangedEventArgs(
                                                   selectedCommunicator != null && selectedCommunicator.Communicator.IsConnected));
            }

            ParameterAnalysisViewModel = new ParameterAnalysisViewModel(this);
            // Starting on the debugger tab also sets ConnectionTools to the debugger toolbar
            // through the setter.
            IsSelectedParameterAnalysis = false;
        }

        /// <summary>
        /// Callback from a row: loads that register into parameter analysis and switches to the
        /// analysis tab.
        /// </summary>
        private void SentParameterToAnalysis(int address, EBaseType baseType)
        {
            ParameterAnalysisViewModel.SetToAnalysis(address, baseType);
            IsSelectedParameterAnalysis = true;
        }

        public string Title
        {
            get { return "Отладчик"; }
        }

        public object ConnectionTools { get; set; }

        public bool IsSelectedParameterAnalysis
        {
            get { return isSelectedParameterAnalysis; }
            // Each assignment builds a new toolbar object around the matching view model, even
            // when the value is unchanged.
            set
            {
                isSelectedParameterAnalysis = value;
                if (isSelectedParameterAnalysis)
                {
                    ConnectionTools = new ParameterAnalysisConnectionTools(ParameterAnalysisViewModel);
                }
                else
                {
                    ConnectionTools = new ParametersDebuggerConnectionTools(this);
                }
                RaisePropertyChanged("ConnectionTools");
                RaisePropertyChanged("IsSelectedParameterAnalysis");
            }
        }

        public ParameterAnalysisViewModel ParameterAnalysisViewModel { get; set; }

        public Thickness MainBorderThickness { get; set; }

        /// <summary>
        /// Progress percentage from the communicator's feedback. A finished operation resets it to
        /// 0.
        /// </summary>
        public int ReadWriteProgress
        {
            get
            {
                return readWriteProgress;
            }
            set
            {
                readWriteProgress = value;
                RaisePropertyChanged("ReadWriteProgress");
            }
        }

        public IEnumerable<CommunicatorWidgetBase> Communicators
        {
            get { return communicators; }
        }       

        public CommunicatorWidgetBase SelectedCommunicator
        {
            get { return selectedCommunicator; }
            // The handlers are moved from the old communicator to the new one, so events from a
            // communicator that is no longer selected stop reaching this view model. The value
            // must not be null, because its Communicator is used straight away.
            set
            {
                if (selectedCommunicator != null)
                {
                    selectedCommunicator.Communicator.ConnectionChanged -= Communicator_ConnectionChanged;
                    selectedCommunicator.Communicator.ErrorEvent -= Communicator_ErrorEvent;
                    selectedCommunicator.Communicator.StateMessageChanged -= Communicator_StateMessageChanged;

                    // Log registration happens only outside partial mode, matching the
                    // registration below.
                    if (!isPartialDebuggerMode) LogWindow.UnregisterCommunicationLogger(SelectedCommunicator.Communicator);
                }

                selectedCommunicator = value;

                // Connection changes are tracked in both modes. Error and state messages are
                // tracked only in full mode.
                selectedCommunicator.Communicator.ConnectionChanged += Communicator_ConnectionChanged;

                if (!isPartialDebuggerMode)
                {
                    LogWindow.RegisterCommunicationLogger(Title, SelectedCommunicator.Communicator);

                    selectedCommunicator.Communicator.ErrorEvent += Communicator_ErrorEvent;
                    selectedCommunicator.Communicator.StateMessageChanged += Communicator_StateMessageChanged;
                }
                RaisePropertyChanged("SelectedCommunicator");
                // The title text is built from the selected communicator, so it has to refresh
                // along with the selection.
                RaisePropertyChanged("SelectedCommunicatorTitle");
            }
        }

        public Visibility DisconnectVisibility { get; private set; }
        
        public Visibility ConnectVisibility { get; private set; }

        public Visibility ConnectingProcessVisibility { get; private set; }

        public string SelectedCommunicatorTitle
        {
            // Fills the settings resource format with the selected communicator's title.
            get { return string.Format(Resources.ModuleDebuggerViewModel_Settings, selectedCommunicator.Title); }
        }

        public bool CommunicatorSettingsEnable { get; private set; }

        public ICommand CloseCommand { get; }

        public ICommand ConnectCommand { get; }
        
        public ICommand DisconnectCommand { get; }

        public ICommand ExportToCSVCommand { get; }

        public Visibility CloseButtonVisibility { get; set; }

        public string DataAddress
        {
            get
            {
                return dataAddress;
            }
            set
            {
                dataAddress = value;
                RaisePropertyChanged("DataAddress");
            }
        }        

        public uint DataAmount
        {
            get
            {
                return dataAmount;
            }
            set
            {
                dataAmount = value;
                RaisePropertyChanged("DataAmount");
            }
        }

        /// <summary>
        /// Choices for the data-type selector. The constructor selects the first one by default.
        /// </summary>
        public IEnumerable<Tuple<string, EBaseType>> DataTypeSource
        {
            get { return ModuleDebuggerConstants.DataTypeSource; }
        }       
        
        public Tuple<string, EBaseType> SelectedDataType { get; set; }
        
        public ObservableCollection<DebugRegisterViewModel> Data { get; }

        public ICommand AddDataCommand { get; set; }

        public ICommand ClearDataCommand { get; set; }

        public ICommand ReadDataCommand { get; set; }

        public ICommand WriteDataCommand { get; set; }

        public ICommand WriteCommandDataCommand
        {
            get; set;
        }

        public ICommand StopCyclicReadCommand { get; set; }

        public Visibility ReadBtnVisibility { get; set; }

        public Visibility StopBtnVisibility { get; set; }

        public bool CyclicReadPeriodMsIsEnable { get; set; }

        public Visibility GraphViewVisibility { get; set; }

        public Visibility ReadWriteProgressVisibility { get; set; }

        public PlotModel PlotModel { get; }

        /// <summary>
        /// BuildGraph chooses the plot type by this flag alone, so the histogram is drawn whenever
        /// it is false. Both setters rebuild with axes fitted to the data.
        /// </summary>
        public bool IsLinearPlotChecked
        {
            get { return isLinearPlotChecked; }
            set
            {
                isLinearPlotChecked = value;
                BuildGraph(true);
                RaisePropertyChanged("IsLinearPlotChecked");
            }
        }

        public bool IsHistogramPlotChecked
        {
            get { return isHistogramPlotChecked; }
            set
            {
                // The value is stored but does not itself choose the plot type. Setting it only
                // triggers a rebuild.
                isHistogramPlotChecked = value;
                BuildGraph(true);
                RaisePropertyChanged("IsHistogramPlotChecked");
            }
        }

        public double ScaleX
        {
            get
            {
                return scaleX;
            }
            set
            {
                // Point i of the linear plot sits at X = i * ScaleX, so changing the scale
                // rebuilds the graph with refitted axes.
                scaleX = value;
                BuildGraph(true);
                RaisePropertyChanged("ScaleX");
            }
        }

        public bool IsGraphView
        {
            get { return isGraphView; }
            set
            {
                // Only the visibility of the graph panel changes. The plot is rebuilt by reads and
                // option changes, not here.
                isGraphView = value;
                GraphViewVisibility = isGraphView ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged("GraphViewVisibility");
            }
        }

        public double CyclicReadPeriodSec { get; set; }

        public bool IsCyclicRead
        {
            get { return isCyclicRead; } 
            set
            {
                isCyclicRead = value;
                // The period field is editable only while cyclic reading is chosen.
                CyclicReadPeriodMsIsEnable = isCyclicRead;

                RaisePropertyChanged("IsCyclicRead");
                RaisePropertyChanged("CyclicReadPeriodMsIsEnable");
            }
        }

        /// <summary>
        /// Swaps to another communicator widget, refreshes its view and syncs the buttons to its
        /// current connection state. The setter only subscribes to future changes and does not
        /// report the present state.
        /// </summary>
        public void UpdateCommunicator(CommunicatorWidgetBase selectedCommunicatorWidgetBase)
        {
            SelectedCommunicator = selectedCommunicatorWidgetBase;
            SelectedCommunicator.UpdateView();
            RaisePropertyChanged("SelectedCommunicator");

            Communicator_ConnectionChanged(null, new CommunicatorConnectionChangedEventArgs(selectedCommunicatorWidgetBase.Communicator.IsConnected));
        }

        private void BeginReadOrWriteWithProgress(bool isRead, bool isCommand = false)
        {
            // Takes a snapshot of the rows at the start, so rows added or removed during the
            // request do not change which registers are sent.
            var registers = new List<IRegister>();
            foreach (DebugRegisterViewModel debugRegisterViewModel in Data)
            {
                registers.Add(debugRegisterViewModel.Register);
            }

            ReadWriteProgressVisibility = Visibility.Visible;
            RaisePropertyChanged("ReadWriteProgressVisibility");
            if (isRead)
            {
                // Progress is stored as each feedback arrives. Only the final Completed or Error
                // state resets the UI, so a failed read also ends the busy state.
                selectedCommunicator.Communicator.BeginRead(registers, ECommunicatorRequestPriority.Normal, feedBack =>
                {
                    ReadWriteProgress = feedBack.PercentageProgress;

                    if (feedBack.State == ECommunicatorRequestState.Completed || feedBack.State == ECommunicatorRequestState.Error)
                    {
                        // The reset goes through the dispatcher because the feedback thread is not
                        // guaranteed to be the UI thread. InvalidateRequerySuggested makes WPF
                        // re-run CanExecute so the buttons enable again.
                        Locator.VisualController.Dispatcher.BeginInvoke(new Action(() =>
                                                                                       {
                                                                                           ReadWriteProgress = 0;
                                                                                           ReadWriteProgressVisibility = Visibility.Collapsed;
                                                                                           RaisePropertyChanged("ReadWriteProgressVisibility");
                                                                                           isReadOrWriteNow = false;
                                                                                           CommandManager.InvalidateRequerySuggested();
                                                                                       }));
                        if (isRead)
                        {
                            // isRead is always true inside this branch. The graph is rebuilt with
                            // default scaling, so the axes fit the newly read values, on the UI
                            // thread that owns the plot and the rows.
                            Locator.VisualController.Dispatcher.BeginInvoke(() => BuildGraph(true));
                        }
                    }
                });
            }
            else
            {
                // Write path: the same progress handling as the read, but the graph is not redrawn
                // afterwards.
                selectedCommunicator.Communicator.BeginWrite(registers, ECommunicatorRequestPriority.Normal, isCommand, feedBack =>
                {
                    ReadWriteProgress = feedBack.PercentageProgress;

                    if (feedBack.State == ECommunicatorRequestState.Completed || feedBack.State == ECommunicatorRequestState.Error)
                    {
                        Locator.VisualController.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ReadWriteProgress = 0;
                            ReadWriteProgressVisibility = Visibility.Collapsed;
                            RaisePropertyChanged("ReadWriteProgressVisibility");
                            isReadOrWriteNow = false;
                            CommandManager.InvalidateRequerySuggested();
                        }));
                    }
                });
            }
        }

        /// <summary>
        /// This runs on a thread-pool thread, not the UI thread. It copies Data on the UI thread,
        /// where rows are added and removed. Only a completed read redraws the graph, there too,
        /// and it keeps the user's current zoom instead of resetting the scale.
        /// </summary>
        private void CyclicRead(Object o)
        {
            var registers = new List<IRegister>();
            // Invoke blocks the timer thread until the copy on the UI thread finishes, so the
            // register list is complete before BeginRead is called.
            Locator.VisualController.Dispatcher.Invoke(() =>
            {
                foreach (DebugRegisterViewModel debugRegisterViewModel in Data)
                {
                    registers.Add(debugRegisterViewModel.Register);
                }
            });

            // Uses the selected communicator at the moment of the tick. The progress bar and busy
            // flag are left untouched during cyclic reads.
            selectedCommunicator.Communicator.BeginRead(registers, ECommunicatorRequestPriority.Normal, feedBack =>
            {
                // Error and in-progress feedback are ignored here, so the graph keeps its last
                // picture until the next successful read.
                if (feedBack.State == ECommunicatorRequestState.Completed)
                {
                    Locator.VisualController.Dispatcher.BeginInvoke(() => BuildGraph());
                }
            });            
        }

        private void Communicator_ErrorEvent(object sender, CommunicatorErrorEventArgs e)
        {
            // Only subscribed outside partial mode. It shows communicator errors as error info
            // messages.
            Locator.VisualController.ShowInfoMessage(new InfoMessageData(e.ErrorMessage, EInfoMessageType.Error, EDelayType.Normal));
        }

        private void Communicator_StateMessageChanged(object sender, CommunicatorStateChangedEventArgs e)
        {
            // Shows communicator state text as an info message. Like the error handler, it is
            // attached only in full mode.
            Locator.VisualController.ShowInfoMessage(new InfoMessageData(e.StateMessage, EInfoMessageType.Info, EDelayType.Normal));
        }

        /// <summary>
        /// This can be called with a null sender from the connect callback or the constructor. On
        /// disconnect it stops the cyclic timer and clears the busy flag, as Stop does.
        /// </summary>
        private void Communicator_ConnectionChanged(object sender, CommunicatorConnectionChangedEventArgs e)
        {
            // Connected: settings lock, Disconnect shows, and the connecting indicator hides.
            if (e.IsConnected)
            {
                CommunicatorSettingsEnable = false;
                DisconnectVisibility = Visibility.Visible;
                ConnectVisibility = Visibility.Collapsed;
                ConnectingProcessVisibility = Visibility.Collapsed;                
            }
            else
            {
                // In partial mode the settings stay locked even after a disconnect.
                if (!isPartialDebuggerMode)
                {
                    CommunicatorSettingsEnable = true;
                }
                // Stops the timer and clears the busy flag so the commands are usable again after
                // a reconnect.
                StopCyclicReadCommand.Execute(null);
                DisconnectVisibility = Visibility.Collapsed;
                ConnectVisibility = Visibility.Visible;                
                ConnectingProcessVisibility = Visibility.Collapsed;
                StopBtnVisibility = Visibility.Collapsed;
                ReadBtnVisibility = Visibility.Visible;
            }

            // The change events are raised in both cases because these properties have private
            // setters that raise nothing themselves.
            RaisePropertyChanged("DisconnectVisibility");
            RaisePropertyChanged("ConnectVisibility");
            RaisePropertyChanged("ConnectingProcessVisibility");
            RaisePropertyChanged("CommunicatorSettingsEnable");
            RaisePropertyChanged("StopBtnVisibility");
            RaisePropertyChanged("ReadBtnVisibility");            
        }

        private void BuildHistogramGraph(bool isDefaultScale = false)
        {
            var items = new List<ColumnItem>();

            // Null values are skipped. The index counts only the plotted columns, so null rows
            // leave no gap, unlike the linear plot.
            foreach(DebugRegisterViewModel regVM in Data) 
            {
                if (regVM.Value != null)
                {
                    // Each column gets the next category index, so Min and Max of CategoryIndex
                    // below span the columns.
                    items.Add(new ColumnItem(Convert.ToDouble(regVM.Value), items.Count));
                }
            }
            var columnSeries = new ColumnSeries { ItemsSource = items, };
            var xAxis = new CategoryAxis { Position = AxisPosition.Bottom, Title = Resources.ModuleDebuggerViewModel_Sample };
            var yAxis = new LinearAxis { Position = AxisPosition.Left, Title = Resources.ModuleDebuggerViewModel_ValueInModules };

            // With at least one column and default scaling, the axes are pinned to the data's
            // extremes. For values 3, 8 and 5, X spans 0..2 and Y spans 3..8. The
            // non-short-circuit & still evaluates both operands.
            if (items.Count > 0 & isDefaultScale) {
                xAxis.Minimum = items.Min(x => x.CategoryIndex);
                xAxis.Maximum = items.Max(x => x.CategoryIndex);
                yAxis.Minimum = items.Min(x => x.Value);
                yAxis.Maximum = items.Max(x => x.Value);
            }

            // Axes and series are replaced as a whole on each build, not updated in place.
            PlotModel.Axes.Clear();
            PlotModel.ResetAllAxes();
            PlotModel.Axes.Add(xAxis);
            PlotModel.Axes.Add(yAxis);

            PlotModel.Series.Clear();
            PlotModel.Series.Add(columnSeries);

            // Passing true makes OxyPlot re-read the series' ItemsSource before redrawing.
            PlotModel.InvalidatePlot(true);
        }

        private void BuildLinearGraph(bool isDefaultScale = false)
        {
            var items = new List<DataPoint>();
            // X uses the row index including null rows, so gaps keep their position. For values 5,
            // null and 7 with ScaleX 0.5, the points are (0,5) and (1,7).
            for (var i = 0; i < Data.Count; i++)
            {               
                if (Data[i].Value != null) 
                {
                    try
                    {
                        items.Add(new DataPoint(i * scaleX, Convert.ToDouble(Data[i].Value)));
                    }
                    catch
                    {
                        // ignored because convert exceptions can be occured
                    }
                }
            }
            var lineSeries = new LineSeries { ItemsSource = items, Color = OxyColors.Blue, StrokeThickness = 0.7 };
            var xAxis = new LinearAxis { Position = AxisPosition.Bottom, Title = Resources.ModuleDebuggerViewModel_Sample };
            var yAxis = new LinearAxis { Position = AxisPosition.Left, Title = Resources.ModuleDebuggerViewModel_ValueInModules };

            // With default scaling, the axes fit the first and last X and the lowest and highest Y
            // of the plotted points. Without it, no limits are set on the new axes.
            if (items.Count > 0 & isDefaultScale)
            {
                xAxis.Minimum = items.Min(x => x.X);
                xAxis.Maximum = items.Max(x => x.X);
                yAxis.Minimum = items.Min(x => x.Y);
                yAxis.Maximum = items.Max(x => x.Y);
            }

            PlotModel.Axes.Clear();
            PlotModel.ResetAllAxes();
            PlotModel.Axes.Add(xAxis);
            PlotModel.Axes.Add(yAxis);

            PlotModel.Series.Clear();
            PlotModel.Series.Add(lineSeries);

            PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Entry point for every redraw. The isDefaultScale argument is passed through unchanged to
        /// the chosen builder.
        /// </summary>
        private void BuildGraph(bool isDefaultScale = false)
        {
            if (isLinearPlotChecked)
            {
                BuildLinearGraph(isDefaultScale);
            }
            else
            {
                BuildHistogramGraph(isDefaultScale);
            }
        }
    }
}
