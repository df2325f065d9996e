/*
 * Periodically reads a user-built list of registers through the debugger's selected communicator,
 * keeps each read as samples, plots them as OxyPlot line series and exports them to CSV.
 * AddDataCommand fills the parameter list, or SetToAnalysis replaces it. StartReadCommand then
 * rebuilds each parameter's data type and register, clears its samples, locks the settings and
 * starts the timer. Each timer tick sends one read for all registers; when it finishes, the reply
 * is handled on the UI dispatcher, which fills samples and extends the plotted lines.
 * StopReadCommand halts the timer and unlocks the settings; a lost connection, a failed read or
 * reaching the chosen sample limit all go through it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Properties;
using ModuleConfigurator.XmlModuleConfigurationsProvider;
using ModuleConfigurator.XmlModuleConfigurationsProviderDataTypes.DataTypes;
using OxyPlot;
using Timer = System.Threading.Timer;

namespace ModuleConfigurator.ViewModel
{
    public class ParameterAnalysisViewModel : ViewModelBase
    {
        /// <summary>
        /// Created stopped; StartReadCommand and StopReadCommand start and halt it through Change,
        /// and Cleanup disposes it.
        /// </summary>
        private readonly Timer analysisReadTimer;
        /// <summary>
        /// Palette that BuildLinearGraph cycles through, one colour per parameter in list order.
        /// </summary>
        private readonly List<OxyColor> availableColors = new List<OxyColor> { OxyColors.Blue, OxyColors.Red, OxyColors.Green, OxyColors.Black, OxyColors.Yellow, OxyColors.Cyan, OxyColors.Purple, OxyColors.Orange, OxyColors.Azure, OxyColors.BlanchedAlmond, OxyColors.DarkCyan, OxyColors.LightGreen, OxyColors.Moccasin, OxyColors.Salmon };
        private readonly ModuleDebuggerViewModel debuggerViewModel;
        private string dataAddress;
        private uint dataAmount;

        public ParameterAnalysisViewModel(ModuleDebuggerViewModel _debuggerViewModel)
        {
            debuggerViewModel = _debuggerViewModel;
            // Infinite due time and period, so no callback fires until StartReadCommand calls
            // Change.
            analysisReadTimer = new Timer(AnalysisReadTimerCallback, null, Timeout.Infinite, Timeout.Infinite);

            Parameters = new ObservableCollection<AnalyzeParameterViewModel>();
            // EmptyParametersVisibility is derived from Count and has no setter, so its change
            // must be announced on every add, remove or clear.
            Parameters.CollectionChanged += (s, e) => RaisePropertyChanged("EmptyParametersVisibility");

            StartReadCommand = new RelayCommand(() =>
            {
                if (Parameters.Count == 0)
                {
                    Locator.VisualController.ShowMessageBox("Нет  параметров", MessageBoxButton.OK, MessageBoxIcon.Asterisk, null);
                    return;
                }
                foreach (var analyzeParameterViewModel in Parameters)
                {
                    // The parser also reports whether the text was hex, and that flag is passed on
                    // to the register built below.
                    var parameterAddress = XmlConfigurationParser.ParseHexOrDecValue(analyzeParameterViewModel.ParameterAddress, out var useHex);
                    // Blank bit fields become null, meaning no bit offset or length; any other
                    // text goes straight to int.Parse.
                    var parameterBitOffset = string.IsNullOrWhiteSpace(analyzeParameterViewModel.BitOffset) ? (int?)null : int.Parse(analyzeParameterViewModel.BitOffset);
                    var parameterBitLength = string.IsNullOrWhiteSpace(analyzeParameterViewModel.BitLength) ? (int?)null : int.Parse(analyzeParameterViewModel.BitLength);
                    // Bit, Empty and Enum types get an EnumDataType carrying the bit offset and
                    // length; every other type gets a plain DataType that does not take them.
                    if (analyzeParameterViewModel.SelectedParameterDataType.Item2 == EBaseType.Bit || analyzeParameterViewModel.SelectedParameterDataType.Item2 == EBaseType.Empty ||
                        analyzeParameterViewModel.SelectedParameterDataType.Item2 == EBaseType.Enum)
                        analyzeParameterViewModel.DataType = new EnumDataType(analyzeParameterViewModel.SelectedParameterDataType.Item2)
                        {
                            BitOffset = parameterBitOffset,
                            BitLength = parameterBitLength
                        };
                    else
                        analyzeParameterViewModel.DataType = new DataType(analyzeParameterViewModel.SelectedParameterDataType.Item2);
                    // The register's length is the byte length of the data type just chosen.
                    analyzeParameterViewModel.Register = new XmlRegister(parameterAddress, useHex, analyzeParameterViewModel.DataType.GetByteLength());
                    // Samples start over for each run, so numbering and plotted X values restart
                    // at 1.
                    analyzeParameterViewModel.Samples.Clear();
                }
                // Settings are locked once the registers are rebuilt, so nothing edits them while
                // a run is in progress, and a field that does not parse leaves them unlocked.
                SetEnableControls(false);
                // Series are rebuilt here because UpdateLinearGraph only extends series it finds
                // by Tag; a parameter with no series would never be drawn.
                BuildLinearGraph(true);
                // Due time 0 makes the first read happen at once; the period is converted to
                // milliseconds and truncated, e.g. 0.25 s gives 250 ms.
                analysisReadTimer.Change(0, (int)(ReadingPeriodSec * 1000));
            }, () => debuggerViewModel.SelectedCommunicator.Communicator.IsConnected);

            StopReadCommand = new RelayCommand(() =>
            {
                // Only the timer is halted; a read already sent still completes and its reply is
                // still processed.
                analysisReadTimer.Change(Timeout.Infinite, Timeout.Infinite);
                SetEnableControls(true);

            }, () => debuggerViewModel.SelectedCommunicator.Communicator.IsConnected);

            // All parameters are written one after another into a single table, each as a block of
            // sample rows followed by a blank separator row.
            ExportToCSVCommand = new RelayCommand(() =>
            {
                var dlg = new SaveFileDialog
                {
                    AddExtension = true,
                    CheckPathExists = true,
                    RestoreDirectory = true,
                    DefaultExt = ".csv"
                };
                if (dlg.ShowDialog() != DialogResult.OK) return;

                var csv = new CsvExport();
                foreach (var analyzeParameterViewModel in Parameters)
                {
                    // One parameter with no samples cancels the whole export, even if other
                    // parameters have data.
                    if (analyzeParameterViewModel.Samples.Count == 0)
                    {
                        System.Windows.MessageBox.Show("Нет данных для выгрузки");
                        return;
                    }

                    for (var i = 0; i < analyzeParameterViewModel.Samples.Count; i++)
                    {
                        csv.AddRow();
                        // The address text is parsed again only so the first row of the block can
                        // show it, formatted back with the same hex or decimal choice.
                        var address = XmlConfigurationParser.ParseHexOrDecValue(analyzeParameterViewModel.ParameterAddress, out var useHex);
                        // Address and bit fields appear only on a parameter's first row, so each
                        // block is labelled once.
                        csv["ParameterAddress"] = i == 0 ? XmlConfigurationParser.GetAddressAsString(address, useHex) : "";
                        // The bit columns are filled only when both offset and length were
                        // entered.
                        if (!string.IsNullOrWhiteSpace(analyzeParameterViewModel.BitOffset) && !string.IsNullOrWhiteSpace(analyzeParameterViewModel.BitLength))
                        {
                            csv["BitOffset"] = i == 0 ? analyzeParameterViewModel.BitOffset : "";
                            csv["BitLength"] = i == 0 ? analyzeParameterViewModel.BitLength : "";
                        }
                        csv["Number"] = analyzeParameterViewModel.Samples[i].Number;
                        csv["Value"] = analyzeParameterViewModel.Samples[i].Value;
                        // Long time string plus milliseconds padded to three digits, e.g. 7 ms is
                        // written as ".007".
                        csv["Time"] = analyzeParameterViewModel.Samples[i].DateTime.ToLongTimeString() + "." + analyzeParameterViewModel.Samples[i].DateTime.Millisecond.ToString("D3");
                        csv["Date"] = analyzeParameterViewModel.Samples[i].DateTime.ToShortDateString();
                    }
                    // Separator row with every column set to an empty value.
                    csv.AddRow();
                    csv["ParameterAddress"] = "";
                    if (!string.IsNullOrWhiteSpace(analyzeParameterViewModel.BitOffset) && !string.IsNullOrWhiteSpace(analyzeParameterViewModel.BitLength))
                    {
                        csv["BitOffset"] = "";
                        csv["BitLength"] = "";
                    }
                    csv["Number"] = "";
                    csv["Value"] = "";
                    csv["Time"] = "";
                    csv["Date"] = "";
                }
                try
                {
                    csv.ExportToFile(dlg.FileName);
                    // The saved file is opened with the program the shell associates with it; a
                    // failure to write or to open it is shown as a message.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }

            }, () => IsEnableSettings && Parameters.FirstOrDefault(x => x.Samples.Count > 0) != null);


            // Appends parameters only; they get no register until a run starts.
            AddDataCommand = new RelayCommand(() =>
            {
                // The entered address is scaled by XmlConstants.AddressMultiplicator, as in the
                // debugger, so the same text means the same register in both.
                var address = XmlConfigurationParser.ParseHexOrDecValue(DataAddress, out var useHex) * XmlConstants.AddressMultiplicator;
                // An amount of 0 adds nothing.
                var amount = DataAmount;
                var size = new DataType(SelectedDataType.Item2).GetByteLength();
                // Consecutive parameters are laid out back to back, e.g. address 0x10, a 2-byte
                // type and amount 3 give 0x20, 0x22, 0x24.
                for (var i = 0; i < amount; i++)
                {
                    Parameters.Add(new AnalyzeParameterViewModel(this, address + size * i, useHex, SelectedDataType.Item2));
                }

            });
            // Series already drawn are removed only when BuildLinearGraph next runs, at the next
            // start or UpdateView.
            ClearDataCommand = new RelayCommand(() => Parameters.Clear());

            // Subscribes to the communicator that is selected at this moment; a disconnect stops
            // the reading.
            debuggerViewModel.SelectedCommunicator.Communicator.ConnectionChanged += Communicator_ConnectionChanged;
            // The default sample limit is the first entry, "10".
            SelectedSamplesCount = SamplesCountSource.FirstOrDefault();

            ReadingPeriodSec = 1;

            PlotModel = new PlotModel();
            BuildLinearGraph(true);
            // Starts idle: settings enabled, Start shown, Stop hidden.
            SetEnableControls(true);

            DataAddress = "0000";
            DataAmount = 1;
            SelectedDataType = DataTypeSource.ElementAt(0);
        }

        public string DataAddress
        {
            get => dataAddress;
            set
            {
                dataAddress = value;
                RaisePropertyChanged("DataAddress");
            }
        }

        public uint DataAmount
        {
            get => dataAmount;
            set
            {
                dataAmount = value;
                RaisePropertyChanged("DataAmount");
            }
        }

        public IEnumerable<Tuple<string, EBaseType>> DataTypeSource => ModuleDebuggerConstants.DataTypeSource;

        /// <summary>
        /// No change notification; the binding sets it, and AddDataCommand reads it when run.
        /// </summary>
        public Tuple<string, EBaseType> SelectedDataType { get; set; }

        public PlotModel PlotModel { get; }

        /// <summary>
        /// Visible once any parameter has at least one sample; it is re-announced after each
        /// completed read.
        /// </summary>
        public Visibility SamplesVisibility => Parameters.FirstOrDefault(x => x.Samples.Count > 0) == null ? Visibility.Collapsed : Visibility.Visible;

        public ObservableCollection<AnalyzeParameterViewModel> Parameters { get; set; }

        public Visibility EmptyParametersVisibility => Parameters.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Read only by StartReadCommand, so a change takes effect at the next start.
        /// </summary>
        public double ReadingPeriodSec { get; set; }

        public IEnumerable<string> SamplesCountSource
        {
            get
            {
                yield return "10";
                yield return "30";
                yield return "50";
                yield return "100";
                yield return "200";
                yield return "500";
                yield return "1000";
                // This last entry is not a number, so LimitSamplesIsExceeded never reports a limit
                // and reading runs until stopped.
                yield return "Без ограничений";
            }
        }

        public string SelectedSamplesCount { get; set; }

        public ICommand AddDataCommand { get; set; }
        public ICommand ClearDataCommand { get; set; }

        public ICommand StartReadCommand { get; set; }

        public ICommand StopReadCommand { get; set; }
        public ICommand ExportToCSVCommand { get; }

        /// <summary>
        /// Changed only by SetEnableControls, which raises its notification.
        /// </summary>
        public Visibility StartReadVisibility { get; set; }

        public Visibility StopReadVisibility { get; set; }

        /// <summary>
        /// Also gates ExportToCSVCommand, so export is unavailable during a run.
        /// </summary>
        public bool IsEnableSettings { get; set; }

        /// <summary>
        /// Rebuilds every series from the current samples and announces PlotModel so the view
        /// redraws.
        /// </summary>
        public void UpdateView()
        {
            BuildLinearGraph(true);
            RaisePropertyChanged("PlotModel");
        }

        private void UpdateLinearGraph()
        {
            foreach (var analyzeParameterViewModel in Parameters)
            {
                // Series are matched to parameters by the Tag set in BuildLinearGraph; a parameter
                // added after the last build has none and is skipped.
                var series = PlotModel.Series.FirstOrDefault(x => x.Tag == analyzeParameterViewModel) as OxyPlot.Series.LineSeries;
                if (series == null)
                    continue;
                // The ItemsSource is the List created in BuildLinearGraph; only samples beyond its
                // length are appended, e.g. 5 points and 7 samples add points with X = 6 and 7.
                var list = (List<DataPoint>)series.ItemsSource;
                if (list.Count < analyzeParameterViewModel.Samples.Count)
                {
                    for (var i = list.Count; i < analyzeParameterViewModel.Samples.Count; i++)
                        list.Add(new DataPoint(i + 1, analyzeParameterViewModel.Samples[i].Value));
                }
            }
            PlotModel.InvalidatePlot(true);
        }

        private void BuildLinearGraph(bool isDefaultScale = false)
        {
            // Series and axes are recreated from scratch; each point's X is the sample index plus
            // 1.
            PlotModel.Series.Clear();
            var xAxis = new OxyPlot.Axes.LinearAxis
            {
                Position = OxyPlot.Axes.AxisPosition.Bottom,
                Title = Resources.ModuleDebuggerViewModel_Sample
            };
            var yAxis = new OxyPlot.Axes.LinearAxis
            {
                Position = OxyPlot.Axes.AxisPosition.Left,
                Title = Resources.ModuleDebuggerViewModel_ValueInModules
            };
            var colorIndex = 0;
            foreach (var parameter in Parameters)
            {
                var points = new List<DataPoint>();
                for (var i = 0; i < parameter.Samples.Count; i++)
                    points.Add(new DataPoint(i + 1, parameter.Samples[i].Value));

                var line = new OxyPlot.Series.LineSeries
                {
                    ItemsSource = points,
                    Tag = parameter,
                    StrokeThickness = 0.7
                };
                // The index wraps after the last colour, so the 15th parameter gets Blue again.
                if (availableColors.Count - 1 < colorIndex)
                    colorIndex = 0;
                line.Color = availableColors[colorIndex];
                colorIndex++;
                PlotModel.Series.Add(line);

                // Series with no points, or calls without isDefaultScale, skip the axis range
                // comparison.
                if (points.Count <= 0 || !isDefaultScale) continue;

                var minSeriesX = points.Min(x => x.X);
                var maxSeriesX = points.Max(x => x.X);
                var minSeriesY = points.Min(x => x.Y);
                var maxSeriesY = points.Max(x => x.Y);
                if (xAxis.Minimum > minSeriesX)
                    xAxis.Minimum = minSeriesX;
                if (xAxis.Maximum < maxSeriesX)
                    xAxis.Maximum = maxSeriesX;
                if (yAxis.Minimum > minSeriesY)
                    yAxis.Minimum = minSeriesY;
                if (yAxis.Maximum < maxSeriesY)
                    yAxis.Maximum = maxSeriesY;
            }
            // New axes replace the old ones; ResetAllAxes discards any zoom or pan.
            PlotModel.Axes.Clear();
            PlotModel.ResetAllAxes();
            PlotModel.Axes.Add(xAxis);
            PlotModel.Axes.Add(yAxis);
            PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// True only when the selected limit parses as a number and some parameter has reached it,
        /// e.g. "100" stops the run as soon as any parameter holds 100 samples.
        /// </summary>
        private bool LimitSamplesIsExceeded()
        {
            int maxSamples;
            return int.TryParse(SelectedSamplesCount, out maxSamples) && Parameters.FirstOrDefault(x => x.Samples.Count >= maxSamples) != null;
        }

        private void AnalysisReadTimerCallback(Object o)
        {
            // Runs on a timer thread; all registers are read in one request, listed on the UI
            // dispatcher where parameters are removed, and the reply is handled there too.
            List<IRegister> registers = null;
            // Invoke blocks the timer thread until the register list has been built on the UI
            // thread.
            Locator.VisualController.Dispatcher.Invoke(() => registers = Parameters.Select(x => x.Register).ToList());
            debuggerViewModel.SelectedCommunicator.Communicator.BeginRead(registers, ECommunicatorRequestPriority.Normal, (s) =>
            {
                // Progress reports are ignored; only final states are handled.
                if (s.State == ECommunicatorRequestState.InProcess)
                    return;
                Locator.VisualController.Dispatcher.Invoke(new Action(() =>
                {
                    // Success and Warning both count as a result: each parameter adds the read
                    // value as a new sample and recalculates.
                    if (s.State == ECommunicatorRequestState.CompletedWithSuccess || s.State == ECommunicatorRequestState.Warning)
                        foreach (var parameter in Parameters)
                        {
                            parameter.FillValueToSamples();
                            parameter.CalcResult();
                        }
                    else if (s.State == ECommunicatorRequestState.CompleteWithError)
                        StopReadCommand.Execute(null);
                    UpdateLinearGraph();
                    RaisePropertyChanged("SamplesVisibility");
                    // Checked after every handled reply, so the run stops on the tick that reaches
                    // the limit.
                    if (LimitSamplesIsExceeded())
                        StopReadCommand.Execute(null);
                }));
            });
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Disposing the timer stops further ticks once the view model is cleaned up.
            analysisReadTimer.Dispose();
        }

        /// <summary>
        /// Replaces the whole list with a single parameter at the given address. A run in progress
        /// is stopped: the new parameter gets its register only when a run starts.
        /// </summary>
        public void SetToAnalysis(int address, bool useHex, EBaseType baseType)
        {
            StopReadCommand.Execute(null);
            Parameters.Clear();
            Parameters.Add(new AnalyzeParameterViewModel(this, address, useHex, baseType));
        }

        private void Communicator_ConnectionChanged(object sender, CommunicatorConnectionChangedEventArgs e)
        {
            // Only a disconnect matters; reconnecting does not restart reading.
            if (!e.IsConnected)
                StopReadCommand.Execute(null);
        }

        /// <summary>
        /// The one place that switches between running and idle UI; Start and Stop visibility are
        /// always opposite.
        /// </summary>
        private void SetEnableControls(bool isEnable)
        {
            IsEnableSettings = isEnable;
            StartReadVisibility = isEnable ? Visibility.Visible : Visibility.Collapsed;
            StopReadVisibility = isEnable ? Visibility.Collapsed : Visibility.Visible;

            RaisePropertyChanged("StartReadVisibility");
            RaisePropertyChanged("StopReadVisibility");
            RaisePropertyChanged("IsEnableSettings");
        }
    }
}
