/*
 * Scans serial ports for MC01/03 adapters and the modules reachable behind them, and matches each
 * module that answers against the known module layouts. At construction the layouts are reduced to
 * distinct protocol and bus-address pairs, taken from each layout's MC01Communicator settings, and
 * the filtered port list is built with every port checked. BeginScan runs Scanning on a background
 * task that reports only through a ScanningState. For each checked port, Scanning opens the port
 * and probes for the adapter, then sets the protocol, reads it back and tests the address for each
 * pair. A match adds a ScanResult carrying MC01Communicator settings, and the scan moves on to the
 * next port.
 */
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.ModuleScanner;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Threading.Tasks;
using ModuleConfigurator.Communicators.ModuleCommunicator;
using ModuleConfigurator.PortControllers;
using System.Windows.Media;
using NLog;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Communicators.ModuleCommunicator.Enums;

namespace ModuleConfigurator.ModuleScanners.MC01
{
    public class MC01ModuleScannerViewModel : ViewModelBase, IModuleScanner
    {
        #region Поля
        /// <summary>
        /// Read once in the constructor to build moduleInfos, and read again for each adapter found
        /// during a scan to resolve module names to current layouts.
        /// </summary>
        private readonly IModuleLayoutsProvider configurationsProvider;
        /// <summary>
        /// Built once at construction, so layouts added later are not probed until a new instance
        /// is created.
        /// </summary>
        private readonly List<MC01ScanModuleInfo> moduleInfos;
        /// <summary>
        /// Only the latest task is kept; a second BeginScan replaces the reference without waiting
        /// for the first task.
        /// </summary>
        private Task scanningTask;
        /// <summary>
        /// Together with mc03BlueToothProtocol, this pair is still probed but is never reported as
        /// a found module.
        /// </summary>
        private readonly byte mc03BlueToothAddress = 0x7F;
        private readonly EMC01Mode mc03BlueToothProtocol = EMC01Mode.EMC01Mode_ModulBUS;
        readonly Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        /// <summary>
        /// One probe target: a protocol/address pair and every layout name configured for it.
        /// ComPortName is filled in only on a find and is written into this shared instance.
        /// </summary>
        private class MC01ScanModuleInfo
        {
            public EMC01Mode Protocol { get; set; }
            public byte BusAddress { get; set; }
            public List<String> ModuleNames { get; set; }
            public string ComPortName { get; set; }

            /// <summary>
            /// Used as the display text of the ScanResult.
            /// </summary>
            public override string ToString()
            {
                return String.Format("Com port: {0}, Bus: {1}, Protocol: {2}", ComPortName, BusAddress, Protocol);
            }
        }

        #region Конструктор
        public MC01ModuleScannerViewModel(IModuleLayoutsProvider configurationsProvider)
        {
            // Must be assigned before GetModuleInfos runs, because that method reads
            // configurationsProvider.
            this.configurationsProvider = configurationsProvider;
            this.moduleInfos = GetModuleInfos();
            UpdateComportNames();
        }
        #endregion

        #region Публичные свойства
        /// <summary>
        /// Bound to the settings widget. Scanning reads IsChecked only once, when the scan starts.
        /// </summary>
        public List<CheckableComport> CheckedComPortNames { get; set; }
        #endregion

        #region Класс CheckableComport
        public class CheckableComport
        {
            public string Name { get; set; }
            public bool IsChecked { get; set; }
        }
        #endregion

        #region Методы

        /// <summary>
        /// Returns at once; callbackState is told of later state changes through the ScanningState.
        /// </summary>
        public void BeginScan(Action<ScanningState> callbackState)
        {
            ScanningState scanningState = new ScanningState(callbackState) { State = EScanState.Idle };
            if (scanningState.IsCancellationRequest)
            {
                scanningState.State = EScanState.Cancelled;
                return;
            }

            ScanningTaskArgs scanningTaskArgs = new ScanningTaskArgs() { ScanningState = scanningState };
            // The task is started without being awaited. All results and errors are reported only
            // through scanningState; an exception out of Scanning, such as a port failing inside
            // ExecuteCommand, ends the scan as Error.
            this.scanningTask = new Task(this.Scanning, scanningTaskArgs);
            this.scanningTask.ContinueWith(t =>
            {
                // Only the message of the first inner exception is kept.
                scanningState.ErrorMessage = t.Exception.InnerException.Message;
                scanningState.State = EScanState.Error;
            }, TaskContinuationOptions.OnlyOnFaulted);
            this.scanningTask.Start();
        }

        private class ScanningTaskArgs
        {
            public ScanningState ScanningState { get; set; }
        }

        public string Name
        {
            get { return "MC01/03"; }
        }

        public Visual ScanSettingsWidget
        {
            // Each read creates a new widget bound to this view model.
            get { return new MC01ModuleScannerSettingsWidget(this); }
        }
        #endregion

        #region Приватные функции

        private void UpdateComportNames()
        {
            // Replaces any earlier selection with a fresh list in which every port is checked.
            CheckedComPortNames = new List<CheckableComport>();
            string[] allPortNames = SerialPortController.GetFilteredComPortNames();
            foreach (var portName in allPortNames)
                CheckedComPortNames.Add(new CheckableComport() { Name = portName, IsChecked = true});
        }

        private void Scanning(object scanningTaskArgs)
        {
            var args = (ScanningTaskArgs)scanningTaskArgs;
            var scanningState = args.ScanningState;
            // Progress divides by all filtered ports, not only the checked ones. For example, with
            // 4 ports and 2 checked, progress goes 25 then 50 and stops there.
            string[] allPortNames = SerialPortController.GetFilteredComPortNames();
            int scannedComCount = 0;
            string[] checkedPortNames = CheckedComPortNames.FindAll(x => x.IsChecked).Select(x => x.Name).ToArray();
            foreach (string comPortName in checkedPortNames)
            {
                if (scanningState.IsCancellationRequest)
                {
                    scanningState.State = EScanState.Cancelled;
                    return;
                }
                // Disposed at the end of every iteration, including the continue paths, so each
                // port is closed before the next is opened.
                using (SerialPortController serialPortController = new SerialPortController(comPortName, 19200, 500, 500))
                {
                    //Открыть порт.
                    Task initOrReconnectTask = Task.Factory.StartNew(() => serialPortController.InitOrReconnect());
                    try
                    {
                        if (!initOrReconnectTask.Wait(3000))
                        {
                            //Попытка предварительного освобождения ресурсов.
                            try
                            {
                                // Disposing a task that has not completed throws
                                // InvalidOperationException, which the empty catch absorbs.
                                initOrReconnectTask.Dispose();
                            }
                            catch
                            {

                            }
                            throw new Exception("Время ожидания подключения к порту " + comPortName + " истекло, порт не будет сканирован.");
                        }

                        // The open can finish without an exception and still leave the port
                        // disconnected.
                        if (!serialPortController.IsConnected)
                            throw new Exception(comPortName + " не был открыт по неизвестным причинам.");
                    }
                    catch (Exception ex)
                    {
                        // A port error does not stop the scan. State is set to Error and the next
                        // port is tried. A scan that finishes without cancellation then ends in
                        // Error rather than Successful, and ErrorMessage keeps only the last
                        // message.
                        scanningState.ErrorMessage = ex.Message;
                        scanningState.State = EScanState.Error;
                        continue;
                    }

                    //Проверка доступности.
                    MC01Request testerModeRequest = MC01Requests.GetResetModeRequest();
                    byte[] rspTestModeBytes = serialPortController.ExecuteCommand(testerModeRequest);
                    // The adapter counts as present only when the first reply byte echoes the
                    // request's first byte. Otherwise the port is counted for progress and a
                    // not-found message is stored, but State stays as it was.
                    if (rspTestModeBytes == null || rspTestModeBytes[0] != testerModeRequest.Data[0])
                    {
                        scanningState.Progress = (int)Math.Ceiling((100.0 / allPortNames.Count()) * (++scannedComCount));
                        scanningState.ErrorMessage = "MC01/03 на " + comPortName + " не найден.";
                        continue;
                    }

                    IEnumerable<IModuleLayoutInfo> moduleLayoutInfos = configurationsProvider.GetModuleLayoutInfos();

                    foreach (MC01ScanModuleInfo moduleInfo in moduleInfos)
                    {
                        if (scanningState.IsCancellationRequest)
                        {
                            scanningState.State = EScanState.Cancelled;
                            return;
                        }
                        // Resets the mode before each pair so every pair starts from the same
                        // mode; the reply to this request is not checked.
                        serialPortController.ExecuteCommand(MC01Requests.GetResetModeRequest());
                        //Установка протокола.
                        MC01Request setModeRequest = MC01Requests.GetSetModeRequest(moduleInfo.Protocol);
                        byte[] rspSetModeBytes = serialPortController.ExecuteCommand(setModeRequest);
                        // A failed set of the mode skips only this pair, and the next pair on the
                        // same port is still tried.
                        if (rspSetModeBytes == null || rspSetModeBytes[0] != setModeRequest.Data[0])
                            continue;

                        if (scanningState.IsCancellationRequest)
                        {
                            scanningState.State = EScanState.Cancelled;
                            return;
                        }

                        //Проверка установки протокола.
                        MC01Request readModeRequest = MC01Requests.GetReadModeRequest();
                        byte[] rspReadModeBytes = serialPortController.ExecuteCommand(readModeRequest);
                        // The read-back must also echo the request's first byte before the address
                        // is tested.
                        if (rspReadModeBytes == null || rspReadModeBytes[0] != readModeRequest.Data[0])
                            continue;

                        if (scanningState.IsCancellationRequest)
                        {
                            scanningState.State = EScanState.Cancelled;
                            return;
                        }

                        //Проверка адреса модуля в шине.
                        MC01Request testConRequest = MC01Requests.GetTestConnectionRequest(moduleInfo.BusAddress);
                        byte[] rspTestConBytes = serialPortController.ExecuteCommand(testConRequest);
                        // Only a reply whose first byte equals the request's first byte is taken
                        // as a found module. No reply, or a first byte that differs, means nobody
                        // answered at this address, and the next protocol/address pair is tried.
                        if (rspTestConBytes != null && rspTestConBytes[0] == testConRequest.Data[0])
                        {
                            //Проверка модуля из сканирования в конфигурации.
                            List<IModuleLayoutInfo> moduleLayoutInfosForSave = moduleInfo.ModuleNames.Select(moduleName => moduleLayoutInfos.FirstOrDefault(x => x.Name == moduleName)).Where(moduleLayoutInfo => moduleLayoutInfo != null).ToList();
                            // A module that answers but has no current layout is skipped, and
                            // scanning of this port continues.
                            if (moduleLayoutInfosForSave.Count <= 0)
                                continue;

                            // This check comes after the reply, so the pair is still probed on the
                            // bus.
                            if (moduleInfo.BusAddress == mc03BlueToothAddress && moduleInfo.Protocol == mc03BlueToothProtocol)//Пропуск адреса модуля.
                                continue;

                            moduleInfo.ComPortName = comPortName;
                            scanningState.FoundModules.Add(new ScanResult(moduleLayoutInfosForSave, moduleInfo.ToString(), new CommunicationInfo()
                            {
                                CommunicatorName = "MC01Communicator",
                                Settings = String.Format("CurrentComPortName={0};Protocol={1};BusAddress={2};SelectedProtocol={3};", moduleInfo.ComPortName, moduleInfo.Protocol, moduleInfo.BusAddress, moduleInfo.Protocol),
                            }
                            ));
                            // At most one module is reported per port; the remaining pairs on this
                            // port are not probed.
                            break;
                        }
                    }
                }
                // Reached after a find or after all pairs were tried. Ports that failed to open
                // skip this line, and ports with no adapter were counted at 166 instead.
                scanningState.Progress = (int)Math.Ceiling((100.0 / allPortNames.Count()) * (++scannedComCount));
            }
            // Error persists if any port failed to open during this run, even when later ports
            // found modules; otherwise the scan ends Successful.
            scanningState.State = scanningState.State == EScanState.Error ? EScanState.Error : EScanState.Successful;
        }

        /// <summary>
        /// A layout with no MC01Communicator entry, or with a missing protocol or bus address, is
        /// logged and left out. The empty throws route those cases to the shared catch.
        /// </summary>
        List<MC01ScanModuleInfo> GetModuleInfos()
        {
            var moduleInfos = new List<MC01ScanModuleInfo>();
            // Shared across all layouts and only filled by the parser; its value is not used
            // afterwards.
            int? responseTimeout = null;

            foreach (IModuleLayoutInfo configuration in configurationsProvider.GetModuleLayoutInfos())
            {
                // Only the first MC01Communicator entry of each layout is used.
                var communicationInfo = configuration.Communications.ToList().Find(x => x.CommunicatorName == "MC01Communicator");
                try
                {
                    EMC01Mode? protocol = null;
                    byte? busAddress = null;
                    if (communicationInfo == null)
                        throw new Exception();
                    // Any exception from parsing the settings also ends in the catch, so a bad
                    // entry only logs and never stops the constructor.
                    MC01Communicator.InitializeModuleSettingsFromString(communicationInfo.Settings, ref protocol, ref busAddress, ref responseTimeout);
                    if (busAddress != null && protocol != null)
                    {
                        // Layouts with the same protocol and address merge into one probe target,
                        // and a name is added only once per pair.
                        MC01ScanModuleInfo mc01ScanModuleInfo = moduleInfos.Find(x => x.BusAddress == busAddress && x.Protocol == protocol);
                        if (mc01ScanModuleInfo == null)
                            moduleInfos.Add(new MC01ScanModuleInfo() { Protocol = (EMC01Mode)protocol, BusAddress = (byte)busAddress, ModuleNames = new List<string> { configuration.Name } });
                        else
                            if (!mc01ScanModuleInfo.ModuleNames.Contains(configuration.Name))
                                mc01ScanModuleInfo.ModuleNames.Add(configuration.Name);
                    }
                    else
                        throw new Exception();
                }
                catch
                {
                    logger.Error("Информация для сканирования модуля {0} не доступна", configuration.Name);
                }
            }
            return moduleInfos;
        }


        #endregion
    }
}
