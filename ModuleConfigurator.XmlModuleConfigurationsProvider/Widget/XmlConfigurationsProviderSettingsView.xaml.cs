/*
 * Code-behind for the provider settings resource dictionary. Its button handler opens a folder
 * picker that starts at the current configuration folder and, when confirmed, writes the chosen
 * folder back to the settings view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider.Widget
{
    /// <summary>
    /// Interaction logic for XmlConfigurationsProviderSettingsView.xaml
    /// </summary>
    public partial class XmlConfigurationsProviderSettingsView : ResourceDictionary
    {
        public XmlConfigurationsProviderSettingsView()
        {
            InitializeComponent();
        }

        private void openDir_btnClick(object sender, RoutedEventArgs e)
        {
            // The clicked control's Tag must hold an XmlConfigurationsProviderSettingsViewModel;
            // any other Tag makes the cast throw before the dialog opens.
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = ((XmlConfigurationsProviderSettingsViewModel)((Control) sender).Tag).FullDir,
            };
            
            // If the user cancels, FullDir is left as it was. Setting it goes through the view
            // model setter, which updates the provider and raises the change notifications.
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ((XmlConfigurationsProviderSettingsViewModel)((Control) sender).Tag).FullDir = folderBrowserDialog.SelectedPath;
            }
        }
    }
}
