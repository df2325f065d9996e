/*
 * Scans one serial port for Modbus modules by polling bus addresses 1 to 254 on a background task.
 * Found modules, progress and the final state are reported through a ScanningState. Subclasses
 * supply the per-address request and the communicator name. The chosen port name and speed are
 * shared by the settings widget and the scan, and every change is saved to user settings for the
 * constructor to restore. The port list must be filled before a saved port can be selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Communicators.ModbusCommon;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.ModuleScanner;
using ModuleConfigurator.ModuleScanners.Properties;
using ModuleConfigurator.PortControllers;
using System.Windows.Media;

namespace ModuleConfigurator.ModuleScanners
{
	public abstract class ModbusScannerBase : ViewModelBase, IModuleScanner
	{
		/// <summary>
		/// If this callback returns false, the scan ends as canceled before the next address is
		/// polled.
		/// </summary>
		public delegate Boolean CheckStopDelegate();

		private readonly IModuleLayoutsProvider configurationsProvider;
		/// <summary>
		/// Only the name is kept. SelectedComPort looks it up in the current list, so it returns
		/// null if a refresh has dropped that port.
		/// </summary>
		private string selectedComPortName;
		private Int32 selectedSpeed;
		private readonly CheckStopDelegate CheckStop;

		protected ModbusScannerBase(IModuleLayoutsProvider _configurationsProvider, CheckStopDelegate check)
		{
			CheckStop = check;
			configurationsProvider = _configurationsProvider;
			ComPortInfos = new ObservableCollection<ComPortInfo>();

			Int32 savedSpeed;
			// A missing or unparsable saved speed falls back to 19200.
			selectedSpeed = Int32.TryParse(Settings.Default.LastSpeed, out savedSpeed) ? savedSpeed : 19200;

			// The list must be filled before the saved port can be matched. If nothing matches, no
			// port is selected.
			UpdateComPortNames();

			foreach (var comPortInfo in ComPortInfos)
				if (comPortInfo.Name == Settings.Default.LastComPort)
				{
					SelectedComPort = comPortInfo;
					break;
				}
		}

		
		protected abstract string CommunicatorName { get; }

		public abstract string Name { get; }

		protected abstract PortControllerRequestBase GetIdentityInfoRequest(byte busAddress);

		protected abstract string ExtractIdentifier(byte[] response);

		protected abstract string ExtractFirmwareVersion(byte[] response);

		public IEnumerable<int> SpeedSource
		{
			get
			{
				yield return 4800;
				yield return 9600;
				yield return 19200;
				yield return 38400;
				yield return 57600;
				yield return 115200;
				yield return 230400;
			}
		}

		public ObservableCollection<ComPortInfo> ComPortInfos { get; private set; }

		public ComPortInfo SelectedComPort
		{
			get { return ComPortInfos.FirstOrDefault(c => c.Name == selectedComPortName); }
			set
			{
				// Null is ignored, so the stored name survives when the list is replaced.
				if (value == null)
					return;

				selectedComPortName = value.Name;

				if (Settings.Default.LastComPort != selectedComPortName)
				{
					Settings.Default.LastComPort = selectedComPortName;
					try
					{
						Settings.Default.Save();
					}
					catch
					{
						Settings.Default.Save();
					}
				}
			}
		}

		public Int32 SelectedSpeed
		{
			get { return selectedSpeed; }
			set
			{
				selectedSpeed = value;

				if (Settings.Default.LastSpeed != selectedSpeed.ToString())
				{
					Settings.Default.LastSpeed = selectedSpeed.ToString();
					try
					{
						Settings.Default.Save();
					}
					catch
					{
						Settings.Default.Save();
					}
				}
			}
		}

		/// <summary>
		/// Returns at once. Scanning runs on a thread-pool task and reports only through the
		/// ScanningState built around callbackState.
		/// </summary>
		public void BeginScan(Action<ScanningState> callbackState)
		{
			var state = new ScanningState(callbackState) { State = EScanState.InProcess };
			// An exception out of Scanning, such as a port failing inside ExecuteCommand, ends the
			// scan as IsError.
			Task.Factory.StartNew(() => Scanning(state)).ContinueWith(t =>
			{
				state.ErrorMessage = t.Exception.InnerException.Message;
				state.State = EScanState.IsError;
			}, TaskContinuationOptions.OnlyOnFaulted);
		}

		public Visual ScanSettingsWidget
		{
			// Each read builds a new view bound to this scanner.
			get { return new ModbusRTUScannerView(this); }
		}

		#region реализация поиска

		public void UpdateComPortNames()
		{
			// The collection is replaced rather than refilled, so the change notification is what
			// makes bindings read the new list.
			ComPortInfos = new ObservableCollection<ComPortInfo>(SerialPortController.GetFilteredComPort());

			RaisePropertyChanged("ComPortInfos");
		}

		private void Scanning(ScanningState callbackState)
		{
			var moduleLayoutInfos = configurationsProvider.GetModuleLayoutInfos();

			// The last argument shrinks as the speed rises: at 19200 it is 4 + ceil(6.25) = 11,
			// and at 4800 it is 4 + 25 = 29.
			using (var serialPortController = new SerialPortController(selectedComPortName, selectedSpeed, 1000, 4 + (Int32)Math.Ceiling(120000d/selectedSpeed)))
			{
				try
				{
					TryOpenComPort(serialPortController);
				}
				catch (Exception e)
				{
					callbackState.ErrorMessage = e.Message;
					callbackState.State = EScanState.IsError;
					return;
				}

				// The bound of 255 stops the byte counter before it could wrap around to 0.
				for (Byte address = 1; address < 255; address++)
				{
					// Both stop sources are checked before each address, so a stop takes effect
					// within one poll.
					if (CheckStop != null && CheckStop() == false)
					{
						serialPortController.Close();
						callbackState.State = EScanState.IsCanceled;
						return;
					}

					if (callbackState.IsCancellationRequest)
					{
						serialPortController.Close();
						callbackState.State = EScanState.IsCanceled;
						return;
					}

					Thread.Sleep(50);

					var getIdentityRequest = GetIdentityInfoRequest(address);
					var response = serialPortController.ExecuteCommand(getIdentityRequest);

					// A port lost mid-scan ends the scan as IsCanceled, not IsError.
					if (serialPortController.IsConnected == false)
					{
						serialPortController.Close();
						callbackState.State = EScanState.IsCanceled;
						return;
					}

					// For address 5, a reply counts only if it is 8 bytes long, starts with 5 and
					// is followed by the TestConnection code. A null reply or any other reply is
					// skipped.
					var handledResponse = response != null && response.Length == 8 && response[0] == address && response[1] == (byte)EModbusFunctionCode.TestConnection;

					if (handledResponse)
					{
						// The settings string carries the speed, address and port as key=value
						// pairs, for example ComPortSpeed=19200;ModuleAddress=5;ComPortName=COM3.
						var comInfo = new CommunicationInfo
						              {
						              	CommunicatorName = CommunicatorName,
						              	Settings = String.Format("ComPortSpeed={0};ModuleAddress={1};ComPortName={2}", SelectedSpeed, address, SelectedComPort.Name)
						              };

						var stateMessage = String.Format("{0}: {1}", Resources.Address, address);

						callbackState.FoundModules.Add(new ScanResult(moduleLayoutInfos, stateMessage, comInfo));
					}

					// The final value is 100*254/255, about 99.6; the IsSuccess state, not progress,
					// marks completion.
					callbackState.Progress = 100.0d*address/255;
				}

				callbackState.State = EScanState.IsSuccess;
				serialPortController.Close();
			}
		}

		private void TryOpenComPort(IPortController serialPortController)
		{
			// Opening runs on its own thread, so a port that hangs while opening holds the scan
			// for at most 500 ms.
			var reconnectThread = new Thread(serialPortController.InitOrReconnect);
			reconnectThread.Start();
			if (reconnectThread.Join(500) == false)
			{
				try
				{
					// Abort can throw. Any error is ignored because the scan is abandoned either
					// way.
					reconnectThread.Abort();
				}
				catch
				{
				}

				throw new Exception(selectedComPortName + " не был открыт за пол секунды, порт не будет сканирован.");
			}

			// The open finished in time but left the port unconnected, and this is reported as the
			// port being busy.
			if (serialPortController.IsConnected == false)
				throw new Exception(selectedComPortName + " занят.");
		}

		#endregion
	}
}
