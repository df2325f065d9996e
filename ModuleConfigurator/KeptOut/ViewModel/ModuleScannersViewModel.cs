/*
 * Builds the list for the scanner selection screen. It has three ScannerViewModel entries, which
 * wrap ModbusRtuScannerViewModel, CalvotroModbusRtuScannerViewModel and
 * MC01ModuleScannerViewModel, in that order. Each entry gets the same layouts provider and the
 * same callback for opening a layout with its communication info. CloseCommand only invokes the
 * close action that the caller passes in.
 */
namespace ModuleConfigurator.ViewModel
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Common.MVVM;
    using Interfaces.Configurations;
    using ModuleScanners;
    using ModuleScanners.MC01;

    #endregion

    public class ModuleScannersViewModel : ViewModelBase
    {
        public ModuleScannersViewModel(Action close, IModuleLayoutsProvider configurationsProvider,
            Action<IModuleLayoutInfo, ICommunicationInfo> openConfig)
        {
            CloseCommand = new RelayCommand(close);
            // The view shows the scanners in list order.
            Scanners = new List<ScannerViewModel>
            {
                new ScannerViewModel(new ModbusRtuScannerViewModel(configurationsProvider), openConfig, configurationsProvider),
                new ScannerViewModel(new CalvotroModbusRtuScannerViewModel(configurationsProvider), openConfig,
                    configurationsProvider),
                new ScannerViewModel(new MC01ModuleScannerViewModel(configurationsProvider), openConfig, configurationsProvider)
            };
        }

        public List<ScannerViewModel> Scanners { get; }
        public ICommand CloseCommand { get; set; }
    }
}
