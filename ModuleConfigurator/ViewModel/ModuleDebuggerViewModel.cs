/*
 * Lets the user read, write and cyclically poll a list of module registers through one selected
 * communicator, and plot the values read as a line or column chart. The constructor picks the
 * communicator and builds every command; the read and write commands collect the registers from
 * the rows in Data and start an asynchronous request. The request's completion callbacks marshal
 * back to the UI dispatcher to clear a shared busy flag and redraw the plot. A threading timer
 * drives cyclic reads, and connection-change events switch the connect, disconnect, read and stop
 * buttons. When a communicator is passed in, the view model runs in a partial mode: it uses the
 * caller's list, hides the close button and locks the communicator settings.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Collections.Generic;
using System.IO.Ports;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.XmlModuleConfigurationsProvider;
using ModuleConfigurator.XmlModuleConfigurationsProviderDataTypes.DataTypes;
using ModuleConfigurator.Properties;
using ModuleConfigurator.Interfaces.Plugins;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using ModuleConfigurator.Interfaces;

namespace ModuleConfigurator.ViewModel
{
	public class ModuleDebuggerViewModel : ViewModelBase
	{
		private readonly List<CommunicatorWidgetBase> communicators;
		/// <summary>
		/// True when a communicator was passed to the constructor; the caller's list is then used,
		/// and logging and error or state subscriptions are skipped.
		/// </summary>
		private readonly bool isPartialDebuggerMode;
		private string dataAddress;
		private uint dataAmount;
		private bool isCyclicRead;
		private bool isGraphView;
		private bool isHistogramPlotChecked;
		private bool isLinearPlotChecked;
		/// <summary>
		/// Busy flag read by the CanExecute predicates of the read, write and export commands; it
		/// is set on the UI thread and cleared from dispatcher callbacks or Stop, hence volatile.
		/// </summary>
		private volatile bool isReadOrWriteNow;
		private bool isSelectedParameterAnalysis;
		private int readWriteProgress;
		/// <summary>
		/// Multiplier applied to the row index to give the X coordinate of the line graph.
		/// </summary>
		private double scaleX;
		private CommunicatorWidgetBase selectedCommunicator;

		public ModuleDebuggerViewModel(Action close,
			CommunicatorWidgetBase selectedCommunicator = null,
			List<CommunicatorWidgetBase> communicatorsSource = null)
		{
			// A supplied communicator selects partial mode; otherwise fresh plugin instances are
			// created in Debug display mode.
			if (selectedCommunicator != null)
			{
				this.communicators = communicatorsSource;
				this.isPartialDebuggerMode = true;
			}
			else
			{
				this.communicators = PluginHost.GetNewPluginInstancesByType<CommunicatorWidgetBase>();
				this.communicators.ForEach(x => x.DisplayMode = ECommunicatorWidgetMode.Debug);
				// Restores the last used communicator by matching Title; if none matches, the
				// first instance in the list is used.
				if (!string.IsNullOrEmpty(Settings.Default.LastCommunicatorName))
				{
					var communicator = this.communicators.Find(x => x.Title == Settings.Default.LastCommunicatorName);
					if (communicator != null)
						selectedCommunicator = communicator;
				}

				if (selectedCommunicator == null && this.communicators.Count > 0)
					selectedCommunicator = this.communicators[0];
			}

			// Assigned before the null check because the setter subscribes to the communicator's
			// events and raises the title change.
			this.SelectedCommunicator = selectedCommunicator;
			if (selectedCommunicator == null)
				throw new Exception("Can't found communicator");

			scaleX = 1;

			CloseButtonVisibility = isPartialDebuggerMode ? Visibility.Collapsed : Visibility.Visible;
			MainBorderThickness = isPartialDebuggerMode ? new Thickness(0) : new Thickness(1);
			CommunicatorSettingsEnable = !isPartialDebuggerMode;
			// Created disabled (infinite due time and period); it only starts ticking when a
			// cyclic read is requested and is stopped again by StopCyclicReadCommand.
			var cyclicReadTimer = new System.Threading.Timer(CyclicRead, null, Timeout.Infinite, Timeout.Infinite);

			PlotModel = new PlotModel();
			Data = new ObservableCollection<DebugRegisterViewModel>();
			CloseCommand = new RelayCommand(close);
			ConnectCommand = new RelayCommand(() =>
			{
				ConnectingProcessVisibility = Visibility.Visible;
                RaisePropertyChanged("ConnectingProcessVisibility");
				// A successful connect is reported through the ConnectionChanged event. The
				// callback only handles failure, resetting the buttons as if a disconnect event
				// had arrived.
				SelectedCommunicator.Communicator.BeginConnect(() =>
				{
					if (SelectedCommunicator.Communicator.IsConnected) return;
					Communicator_ConnectionChanged(null, new CommunicatorConnectionChangedEventArgs(false));
				});
			}, () => this.SelectedCommunicator != null);
			DisconnectCommand = new RelayCommand(() =>SelectedCommunicator.Communicator.Disconnect());
			AddDataCommand = new RelayCommand(() =>
			{

				// Accepts hex or decimal text; isHex is passed on so each row shows its address in
				// the same base it was entered in.
				var startAddr = XmlConfigurationParser.ParseHexOrDecValue(DataAddress, out var isHex);
				startAddr *= XmlConstants.AddressMultiplicator;
				// Rows are laid out back to back by the byte length of the selected type. For
				// example, a start of 100 with a 2-byte type and an amount of 3 gives 100, 102 and
				// 104.
				for (int i = 0; i < DataAmount; i++)
					Data.Add(new DebugRegisterViewModel(
						delegate (DebugRegisterViewModel r) { Data.Remove(r); },
						startAddr + new DataType(SelectedDataType.Item2).GetByteLength() * i,
						isHex,
						SelectedDataType.Item2,
						SentParameterToAnalysis));
			});
			ClearDataCommand = new RelayCommand(() => Data.Clear());

			CyclicReadPeriodSec = 1d;
			StopBtnVisibility = Visibility.Collapsed;
			ReadWriteProgressVisibility = Visibility.Collapsed;
			ReadDataCommand = new RelayCommand(() =>
				{
					// The flag is raised before the request starts so the commands disable at
					// once; in cyclic mode it stays raised until Stop or a disconnect clears it.
					isReadOrWriteNow = true;
					if (IsCyclicRead)
					{
						StopBtnVisibility = Visibility.Visible;
						ReadBtnVisibility = Visibility.Collapsed;
						RaisePropertyChanged("StopBtnVisibility");
						RaisePropertyChanged("ReadBtnVisibility");
						// A due time of 0 makes the first read run immediately; the period is
						// converted to milliseconds, so 1 second gives 1000 and 0.25 gives 250.
						cyclicReadTimer.Change(0, Convert.ToInt32(CyclicReadPeriodSec*1000));
					}
					else
						BeginReadOrWriteWithProgress(true);
				},
				() => SelectedCommunicator.Communicator.IsConnected && !isReadOrWriteNow);

			StopCyclicReadCommand = new RelayCommand(() =>
			{
				// Disabling the timer does not wait for a CyclicRead call that has already
				// started; its result can still redraw the plot.
				cyclicReadTimer.Change(Timeout.Infinite, Timeout.Infinite);
				StopBtnVisibility = Visibility.Collapsed;
				ReadBtnVisibility = Visibility.Visible;
                RaisePropertyChanged("StopBtnVisibility");
                RaisePropertyChanged("ReadBtnVisibility");
				isReadOrWriteNow = false;
			});

			WriteDataCommand = new RelayCommand(() =>
				{
					isReadOrWriteNow = true;
					BeginReadOrWriteWithProgress(false);
				},
				() => SelectedCommunicator.Communicator.IsConnected && !isReadOrWriteNow);

			WriteCommandDataCommand = new RelayCommand(() =>
				{
					isReadOrWriteNow = true;
					// Same as the plain write, but asks the communicator to send the registers as
					// command data.
					BeginReadOrWriteWithProgress(false, true);
				},
				() => SelectedCommunicator.Communicator.IsConnected && !isReadOrWriteNow);

			ExportToCSVCommand = new RelayCommand(() =>
				{
					if (Data == null || Data.Count == 0)
					{
						System.Windows.MessageBox.Show("Нет данных для выгрузки");
						return;
					}

					var save = new SaveFileDialog
					{
						AddExtension = true,
						CheckPathExists = true,
						RestoreDirectory = true,
						DefaultExt = ".csv"
					};
					if (save.ShowDialog() != DialogResult.OK)
						return;

					var csv = new CsvExport();

					for (int i = 0; i < Data.Count; i++)
					{
						// One CSV line per row; Number is the 1-based position in the list, not
						// the register address.
						csv.AddRow();
						csv["Address"] = XmlConfigurationParser.GetAddressAsString(Data[i].Register);
						csv["Number"] = i + 1;
						csv["Value"] = Data[i].Value;
					}

					try
					{
						csv.ExportToFile(save.FileName);
						// Opens the saved file with the shell's default program; any failure in
						// export or launch is shown to the user instead of being thrown.
						Process.Start(new ProcessStartInfo(save.FileName) { UseShellExecute = true });
					}
					catch (Exception ex)
					{
						System.Windows.MessageBox.Show(ex.Message);
					}
				}, ()=>!isReadOrWriteNow);

			ConnectVisibility = Visibility.Visible;
			DisconnectVisibility = Visibility.Collapsed;
			ConnectingProcessVisibility = Visibility.Collapsed;
			DataAddress = "0000";
			DataAmount = 5;
			// The first entry of the constant data type list is the default type for the initial
			// rows.
			SelectedDataType = DataTypeSource.ElementAt(0);
			IsCyclicRead = false;
			// Setting this builds the graph right away, so PlotModel and Data must already exist
			// at this point.
			IsLinearPlotChecked = true;
			// Fills the list with five rows starting at address 0000 using the defaults set above.
			AddDataCommand.Execute(null);
			// In partial mode the communicator may already be connected, so the buttons are synced
			// with its current state.
			if (isPartialDebuggerMode)
				Communicator_ConnectionChanged(null, new CommunicatorConnectionChangedEventArgs(selectedCommunicator != null && selectedCommunicator.Communicator.IsConnected));
			// Must exist before IsSelectedParameterAnalysis is set, which also creates
			// ConnectionTools; ConnectionTools is null until then.
			this.ParameterAnalysisViewModel = new ParameterAnalysisViewModel(this);
			IsSelectedParameterAnalysis = false;
		}

		#region Properties

		public string Title => "Отладчик";
		public object ConnectionTools { get; set; }

		public bool IsSelectedParameterAnalysis
		{
			get { return isSelectedParameterAnalysis; }
			set
			{
				isSelectedParameterAnalysis = value;
				// A new tools object is built on every assignment: the analysis toolbar when
				// analysis is selected, otherwise the debugger toolbar bound to this view model.
				this.ConnectionTools = isSelectedParameterAnalysis ? new ParameterAnalysisConnectionTools(ParameterAnalysisViewModel) : (object)new ParametersDebuggerConnectionTools(this);
				this.RaisePropertyChanged("ConnectionTools");
				this.RaisePropertyChanged("IsSelectedParameterAnalysis");
			}
		}
		public ParameterAnalysisViewModel ParameterAnalysisViewModel { get; set; }

		public Thickness MainBorderThickness { get; set; }

		public int ReadWriteProgress
		{
			get { return readWriteProgress; }
			set
			{
				readWriteProgress = value;
				RaisePropertyChanged("ReadWriteProgress");
			}
		}

		public IEnumerable<CommunicatorWidgetBase> Communicators => communicators;

		public CommunicatorWidgetBase SelectedCommunicator
		{
			get { return selectedCommunicator; }
			set
			{
				// Detaches from the previous communicator so that its events stop driving this
				// view model after the switch.
				if (selectedCommunicator != null)
				{
					selectedCommunicator.Communicator.ConnectionChanged -= Communicator_ConnectionChanged;
					selectedCommunicator.Communicator.ErrorEvent -= Communicator_ErrorEvent;
					selectedCommunicator.Communicator.StateMessageChanged -= Communicator_StateMessageChanged;
					if (!isPartialDebuggerMode)
						LogWindow.UnregisterCommunicationLogger(SelectedCommunicator.Communicator);
				}

				selectedCommunicator = value;
				// The connection handler is attached in both modes; logging and the error and
				// state messages are attached only in full mode.
				selectedCommunicator.Communicator.ConnectionChanged += Communicator_ConnectionChanged;
				if (!isPartialDebuggerMode)
				{
					LogWindow.RegisterCommunicationLogger(Title, SelectedCommunicator.Communicator);
					selectedCommunicator.Communicator.ErrorEvent += Communicator_ErrorEvent;
					selectedCommunicator.Communicator.StateMessageChanged += Communicator_StateMessageChanged;
				}
				RaisePropertyChanged("SelectedCommunicator");
				RaisePropertyChanged("SelectedCommunicatorTitle");
			}
		}

		public Visibility DisconnectVisibility { get; private set; }

		public Visibility ConnectVisibility { get; private set; }

		public Visibility ConnectingProcessVisibility { get; private set; }

		public string SelectedCommunicatorTitle
		{
			// Inserts the communicator's title into a localized format string.
			get { return String.Format(Resources.ModuleDebuggerViewModel_Settings, selectedCommunicator.Title); }
		}

		public bool CommunicatorSettingsEnable { get; private set; }
		public ICommand CloseCommand { get; }
		public ICommand ConnectCommand { get; }
		public ICommand DisconnectCommand { get; }
		public ICommand ExportToCSVCommand { get; }
		public Visibility CloseButtonVisibility { get; set; }

		public string DataAddress
		{
			get { return dataAddress; }
			set
			{
				dataAddress = value;
				RaisePropertyChanged("DataAddress");
			}
		}

		public uint DataAmount
		{
			get { return dataAmount; }
			set
			{
				dataAmount = value;
				RaisePropertyChanged("DataAmount");
			}
		}

		public IEnumerable<Tuple<string, EBaseType>> DataTypeSource => ModuleDebuggerConstants.DataTypeSource;

		public Tuple<string, EBaseType> SelectedDataType { get; set; }
		public ObservableCollection<DebugRegisterViewModel> Data { get; }
		public ICommand AddDataCommand { get; set; }
		public ICommand ClearDataCommand { get; set; }
		public ICommand ReadDataCommand { get; set; }
		public ICommand WriteDataCommand { get; set; }
		public ICommand WriteCommandDataCommand { get; set; }
		public ICommand StopCyclicReadCommand { get; set; }
		public Visibility ReadBtnVisibility { get; set; }
		public Visibility StopBtnVisibility { get; set; }
		public bool CyclicReadPeriodMsIsEnable { get; set; }
		public Visibility GraphViewVisibility { get; set; }
		public Visibility ReadWriteProgressVisibility { get; set; }
		public PlotModel PlotModel { get;}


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
				isHistogramPlotChecked = value;
				BuildGraph(true);
				RaisePropertyChanged("IsHistogramPlotChecked");
			}
		}

		public double ScaleX
		{
			get { return scaleX; }
			set
			{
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
				isGraphView = value;
				GraphViewVisibility = isGraphView ? Visibility.Visible : Visibility.Collapsed;
				RaisePropertyChanged("GraphViewVisibility");
				RaisePropertyChanged("IsGraphView");
			}
		}

		public double CyclicReadPeriodSec { get; set; }
		public bool IsCyclicRead
		{
			get { return isCyclicRead; }
			set
			{
				isCyclicRead = value;
				CyclicReadPeriodMsIsEnable = isCyclicRead;
				RaisePropertyChanged("IsCyclicRead");
				RaisePropertyChanged("CyclicReadPeriodMsIsEnable");
			}
		}

		#endregion

		private void SentParameterToAnalysis(int address, bool useHex, EBaseType baseType)
		{
			ParameterAnalysisViewModel.SetToAnalysis(address, useHex, baseType);
			IsSelectedParameterAnalysis = true;
		}

		/// <summary>
		/// Switches to another communicator, refreshes its widget and resyncs the buttons with its
		/// connection state, since no ConnectionChanged event will fire for a connection that
		/// already exists.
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
			// The register list is taken on the calling thread before the request starts, so rows
			// added or removed afterwards do not affect this request.
			var registers = new List<IRegister>();
			foreach (var debugRegisterViewModel in Data)
				registers.Add(debugRegisterViewModel.Register);

			ReadWriteProgressVisibility = Visibility.Visible;
			RaisePropertyChanged("ReadWriteProgressVisibility");

			if (isRead)
				selectedCommunicator.Communicator
					.BeginRead(registers, ECommunicatorRequestPriority.VeryHigh, feedBack =>
					{
						// Progress is set from whatever thread the communicator reports on, so the
						// bar follows each intermediate state.
						ReadWriteProgress = feedBack.PercentageProgress;
						// Intermediate states only update progress; every final state (Success, Error,
						// Canceled) ends the operation and releases the busy flag.
						if (feedBack.State == ECommunicatorRequestState.InProcess) return;
						Locator.VisualController.Dispatcher.BeginInvoke((Action)(()=>
						{
							ReadWriteProgress = 0;
							ReadWriteProgressVisibility = Visibility.Collapsed;
							RaisePropertyChanged("ReadWriteProgressVisibility");
							isReadOrWriteNow = false;
							// Makes WPF re-evaluate the CanExecute predicates now that the busy
							// flag is cleared.
							CommandManager.InvalidateRequerySuggested();
						}));	

						// Queued to the UI thread after the cleanup: the plot and the rows it reads
						// belong to that thread.
						if (isRead)
							Locator.VisualController.Dispatcher.BeginInvoke(() => BuildGraph(true));
					});
			else
				selectedCommunicator.Communicator
					.BeginWrite(registers, ECommunicatorRequestPriority.VeryHigh, isCommand, feedBack =>
					{
						// Mirrors the read callback: intermediate states update progress, and a
						// final state hides the bar and clears the busy flag.
						ReadWriteProgress = feedBack.PercentageProgress;
						if (feedBack.State == ECommunicatorRequestState.InProcess) return;
						Locator.VisualController.Dispatcher.BeginInvoke((Action)(() =>
						{
							ReadWriteProgress = 0;
							ReadWriteProgressVisibility = Visibility.Collapsed;
							RaisePropertyChanged("ReadWriteProgressVisibility");
							isReadOrWriteNow = false;
							CommandManager.InvalidateRequerySuggested();
						}));

						if (isRead)
							Locator.VisualController.Dispatcher.BeginInvoke(() => BuildGraph(true));
					});
		}

		/// <summary>
		/// Runs on a timer thread; the rows are listed and the graph redrawn on the UI thread,
		/// where the user adds and removes rows.
		/// </summary>
		private void CyclicRead(Object o)
		{
			var registers = new List<IRegister>();
			Locator.VisualController.Dispatcher.Invoke(() =>
			{
				foreach (var debugRegisterViewModel in Data)
					registers.Add(debugRegisterViewModel.Register);
			});
			selectedCommunicator.Communicator
				.BeginRead(registers, ECommunicatorRequestPriority.VeryHigh, feedBack =>
				{
					// Only successful reads redraw; cyclic reads leave the progress bar and the
					// busy flag alone.
					if (feedBack.State != ECommunicatorRequestState.CompletedWithSuccess) return;
					// Redraws without pinning the axes to the data range, so the axes of the new
					// plot are left without fixed limits on each tick.
					Locator.VisualController.Dispatcher.BeginInvoke(() => BuildGraph());
				});
		}

		#region Event handlers

		private void Communicator_ErrorEvent(object sender, CommunicatorErrorEventArgs e)
		{
			// Shown as an error banner; this handler is only attached in full mode.
			Locator.VisualController.ShowInfoMessage(new InfoMessageData(e.ErrorMessage, EInfoMessageType.Error));
		}

		private void Communicator_StateMessageChanged(object sender, CommunicatorStateChangedEventArgs e)
		{
			Locator.VisualController.ShowInfoMessage(new InfoMessageData(e.StateMessage, EInfoMessageType.Info));
		}

		/// <summary>
		/// Also invoked directly with a null sender to sync the buttons without a real event. On
		/// disconnect the cyclic read is stopped and the busy flag cleared, as Stop does.
		/// </summary>
		private void Communicator_ConnectionChanged(object sender, CommunicatorConnectionChangedEventArgs e)
		{
			if (e.IsConnected)
			{
				CommunicatorSettingsEnable = false;
				DisconnectVisibility = Visibility.Visible;
				ConnectVisibility = Visibility.Collapsed;
				ConnectingProcessVisibility = Visibility.Collapsed;
			}
			else
			{
				// In partial mode the communicator settings stay locked even after a disconnect.
				if (!isPartialDebuggerMode)
					CommunicatorSettingsEnable = true;
				// Stops the timer and resets the buttons and the busy flag so a read can start
				// again after reconnecting.
				StopCyclicReadCommand.Execute(null);
				DisconnectVisibility = Visibility.Collapsed;
				ConnectVisibility = Visibility.Visible;
				ConnectingProcessVisibility = Visibility.Collapsed;
				StopBtnVisibility = Visibility.Collapsed;
				ReadBtnVisibility = Visibility.Visible;
			}

			// All six notifications are raised in both branches because the properties use private
			// setters without notification.
			RaisePropertyChanged("DisconnectVisibility");
			RaisePropertyChanged("ConnectVisibility");
			RaisePropertyChanged("ConnectingProcessVisibility");
			RaisePropertyChanged("CommunicatorSettingsEnable");
			RaisePropertyChanged("StopBtnVisibility");
			RaisePropertyChanged("ReadBtnVisibility");
		}

		#endregion

		#region Graph builders

		private void BuildHistogramGraph(bool isDefaultScale = false)
		{
			var columnItems = new List<ColumnItem>();
			foreach (var reg in Data)
			{
				// Rows without a value are skipped, and each column's category is its position
				// among the kept rows. For example, values [5, null, 7] give columns 0 and 1.
				if (reg.Value == null)
					continue;
				columnItems.Add(new ColumnItem(Convert.ToDouble(reg.Value), columnItems.Count));
			}

			var columnSeries = new ColumnSeries();
			{
				columnSeries.ItemsSource = columnItems;
			}

			var categoryAxis = new CategoryAxis();
			{
				categoryAxis.Position = AxisPosition.Bottom;
				categoryAxis.Title = Resources.ModuleDebuggerViewModel_Sample;
			}

			var valueAxis = new LinearAxis();
			{
				valueAxis.Position = AxisPosition.Left;
				valueAxis.Title = Resources.ModuleDebuggerViewModel_ValueInModules;
			}

			// With the default scale, the axes are pinned exactly to the data range; otherwise
			// their limits stay unset.
			if (columnItems.Count > 0 && isDefaultScale)
			{
				categoryAxis.Minimum = columnItems.Min(x => x.CategoryIndex);
				categoryAxis.Maximum = columnItems.Max(x => x.CategoryIndex);
				valueAxis.Minimum = columnItems.Min(x => x.Value);
				valueAxis.Maximum = columnItems.Max(x => x.Value);
			}

			// Axes and series are replaced on every build, so switching between graph kinds leaves
			// no stale axis behind.
			PlotModel.Axes.Clear();
			PlotModel.ResetAllAxes();
			PlotModel.Axes.Add(categoryAxis);
			PlotModel.Axes.Add(valueAxis);
			PlotModel.Series.Clear();
			PlotModel.Series.Add(columnSeries);

			// Passing true makes the plot reread its ItemsSource rather than only repaint.
			PlotModel.InvalidatePlot(true);
		}

		private void BuildLinearGraph(bool isDefaultScale = false)
		{
			var points = new List<DataPoint>();
			// Unlike the histogram, X keeps the original row index, so a missing value leaves a
			// gap. For example, with scaleX 0.5 the values [3, null, 4] give points (0, 3) and (1,
			// 4).
			for (var i = 0; i < Data.Count; i++)
				if (Data[i].Value != null)
				{
					try
					{
						// Values that cannot be converted to double are dropped silently by the
						// empty catch.
						points.Add(new DataPoint(i*scaleX, Convert.ToDouble(Data[i].Value)));
					}
					catch
					{
					}
				}

			var line = new LineSeries();
			{
				line.ItemsSource = points;
				line.Color = OxyColors.Blue;
				line.StrokeThickness = 0.7;
			}

			var sampleAxis = new LinearAxis();
			{
				sampleAxis.Position = AxisPosition.Bottom;
				sampleAxis.Title = Resources.ModuleDebuggerViewModel_Sample;
			}

			var valueAxis = new LinearAxis();
			{
				valueAxis.Position = AxisPosition.Left;
				valueAxis.Title = Resources.ModuleDebuggerViewModel_ValueInModules;
			}

			if (points.Count > 0 && isDefaultScale)
			{
				// Pins both axes to the exact minimum and maximum of the plotted points.
				sampleAxis.Minimum = points.Min(x => x.X);
				sampleAxis.Maximum = points.Max(x => x.X);
				valueAxis.Minimum = points.Min(x => x.Y);
				valueAxis.Maximum = points.Max(x => x.Y);
			}

			PlotModel.Axes.Clear();
			PlotModel.ResetAllAxes();
			PlotModel.Axes.Add(sampleAxis);
			PlotModel.Axes.Add(valueAxis);
			PlotModel.Series.Clear();
			PlotModel.Series.Add(line);

			PlotModel.InvalidatePlot(true);
		}

		private void BuildGraph(bool isDefaultScale = false)
		{
			// Only the linear flag decides; whenever it is false the histogram is drawn, whatever
			// IsHistogramPlotChecked holds.
			if (isLinearPlotChecked)
				BuildLinearGraph(isDefaultScale);
			else
				BuildHistogramGraph(isDefaultScale);
		}

		#endregion
	}
}
