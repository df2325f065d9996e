/*
 * User control that exposes two view models, supplied by its caller, as read-only properties for
 * its XAML to bind to. One click handler closes the popup kept in the clicked element's Tag.
 */
using System.Windows;
using System.Windows.Controls;
using ModuleConfigurator.ViewModel;

namespace ModuleConfigurator.View
{
    /// <summary>
    /// Логика взаимодействия для ModuleLayoutProvidersControl.xaml
    /// </summary>
    public partial class ModuleLayoutProvidersControl : UserControl
    {
        /// <summary>
        /// Both properties are set before InitializeComponent so that bindings created while the
        /// markup loads already see them; they raise no change notification later.
        /// </summary>
        public ModuleLayoutProvidersControl(ModuleLayoutsProvidersViewModel viewModel, RecentConfigurationsViewModel recentConfigurationsViewModel)
        {
            ViewModel = viewModel;

            RecentConfigurationsViewModel = recentConfigurationsViewModel;

            InitializeComponent();
        }

        public ModuleLayoutsProvidersViewModel ViewModel { get; }
        public RecentConfigurationsViewModel RecentConfigurationsViewModel { get; }
        

        /// <summary>
        /// The sender's Tag must hold a Popup; a null or other Tag makes this line throw.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            ((System.Windows.Controls.Primitives.Popup) ((FrameworkElement) sender).Tag).IsOpen = false;
        }
    }
}
