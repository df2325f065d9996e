using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.ModuleScanner;

namespace ModuleConfigurator.ViewModel
{
    /// <summary>
    /// A module found by a scan: the user picks its layout, and Connect opens that layout with the
    /// link settings the scan found.
    /// </summary>
    public class FoundModuleInfoViewModel : ViewModelBase
    {
        public FoundModuleInfoViewModel(ScanResult scanResult, Action<IModuleLayoutInfo, ICommunicationInfo> openConfig,
            IModuleLayoutsProvider configurationsProvider)
        {
            ScanResult = scanResult;
            Layouts = scanResult.ProspectiveLayouts.ToList();
            SelectedLayout = Layouts.FirstOrDefault();
            // An unsigned layout asks before it opens, as it does from the module list.
            ConnectCommand = new RelayCommand(
                () => Locator.OpenConfigurationWithConfirmIfRequired(SelectedLayout, () => openConfig(SelectedLayout, scanResult.CommunicationInfo)),
                () => SelectedLayout != null);
        }

        public ScanResult ScanResult { get; }

        public string AdditionalInfo => ScanResult.AdditionalInfo;

        public List<IModuleLayoutInfo> Layouts { get; }

        public IModuleLayoutInfo SelectedLayout { get; set; }

        public ICommand ConnectCommand { get; }
    }
}
