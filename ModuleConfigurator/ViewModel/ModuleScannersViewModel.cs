/*
 * Builds the scanner list for the scanner screen, which here holds a single Modbus RTU scanner
 * wrapped in a ScannerViewModel. The scanner gets a function that reads ModuleScannersVisible each
 * time it is called rather than a value fixed at construction. CloseCommand simply runs the
 * supplied close action.
 */
using System;
using System.Collections.Generic;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.ModuleScanners;

namespace ModuleConfigurator.ViewModel
{
    public class ModuleScannersViewModel : ViewModelBase
    {
        public ModuleScannersViewModel(MainViewModel mainViewModel, Action close, IModuleLayoutsProvider configurationsProvider,
            Action<IModuleLayoutInfo, ICommunicationInfo> openConfig)
        {
            CloseCommand = new RelayCommand(close);
            Scanners = new List<ScannerViewModel>
            {
                new ScannerViewModel(
                    new ModbusRtuScannerViewModel(configurationsProvider, () => mainViewModel.ModuleScannersVisible), openConfig, configurationsProvider
                )
            };
        }

        public List<ScannerViewModel> Scanners { get; }

        public System.Windows.Input.ICommand CloseCommand { get; set; }
    }
}
