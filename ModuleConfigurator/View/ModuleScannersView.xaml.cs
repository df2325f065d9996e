/*
 * User control whose ModuleScannersViewModel is built from the constructor's arguments and exposed
 * through ViewModel for the XAML to bind to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.View;
using ModuleConfigurator.ViewModel;

namespace ModuleConfigurator.View
{
    /// <summary>
    /// Логика взаимодействия для ModuleScannersView.xaml
    /// </summary>
    public partial class ModuleScannersView : UserControl
    {
        /// <summary>
        /// The view model is created before InitializeComponent so it exists when the markup's
        /// bindings resolve; the close and open-configuration callbacks are handed straight to it.
        /// </summary>
        public ModuleScannersView(MainViewModel mainViewModel, Action close, IModuleLayoutsProvider configurations_provider, Action<IModuleLayoutInfo, ICommunicationInfo> open_config)
        {
            ViewModel = new ModuleScannersViewModel(mainViewModel, close, configurations_provider, open_config);
            InitializeComponent();
        }

        public ModuleScannersViewModel ViewModel { get; }
    }
}
