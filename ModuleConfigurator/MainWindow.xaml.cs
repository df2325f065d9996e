/*
 * Main window code-behind: the constructor starts plugin loading on a background task, applies the
 * stored language, creates the main view model and grants service rights for a "/service"
 * argument. Loading the window starts the view model's Init, closing it saves the settings, and
 * the closed window ends the whole process. Dragged files are accepted only as .xml, .modcfg or
 * .modbcf. Dropped .xml files open through the selected provider; the other two types go through
 * OpenConfigSettingFromFile.
 */
#region using

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Properties;

#endregion

namespace ModuleConfigurator
{
    /// <summary> Interaction logic for MainWindow.xaml. </summary>
    public partial class MainWindow : Window, System.Windows.Forms.IWin32Window
    {
        public MainWindow()
        {
            // Plugin loading is not awaited and runs alongside the rest of the window's startup.
            System.Threading.Tasks.Task.Factory.StartNew(PluginHost.LoadPlugins);
            App.Language = Settings.Default.Localization;
            Main = new MainViewModel();
            InitializeComponent();
            // Any unhandled UI-thread exception is shown as an error box and marked handled, so
            // the application keeps running.
            Application.Current.DispatcherUnhandledException += (s, e) =>
            {
                Locator.VisualController.ShowMessageBox(e.Exception.Message, icon: System.Windows.Forms.MessageBoxIcon.Error);
                e.Handled = true;
            };
            var commandLineArgs = Environment.GetCommandLineArgs();
            foreach (var commandLineArg in commandLineArgs)
            {
                // Only spaces are trimmed and the match is case-sensitive, so "/Service" grants
                // nothing. The check runs over every argument, including the program path.
                if (commandLineArg.Trim(' ') == "/service")
                {
                    Locator.UserRights.Add(EUserRight.PrivateWriteAccessParametersWriteToModule);
                    Locator.UserRights.Add(EUserRight.ModuleDebugger);
                }
            }
        }

        public MainViewModel Main { get; }


        /// <summary>
        /// Returns the handle of the application's main window, not necessarily this instance's
        /// handle.
        /// </summary>
        public IntPtr Handle => new WindowInteropHelper(Application.Current.MainWindow).Handle;

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e) => Main.Init();

        private void MainWindow_OnClosing(object sender, CancelEventArgs e) => Settings.Default.Save();

        /// <summary>
        /// Killing the process also ends any background tasks that are still running.
        /// </summary>
        private void MainWindow_OnClosed(object sender, EventArgs e) => Process.GetCurrentProcess().Kill();

        /// <summary>
        /// Rejects the whole drag if any file has another extension; for example, a.xml plus b.txt
        /// gives None. Data without a file list falls through to Move.
        /// </summary>
        private void MainWindow_OnDragEnter(object sender, DragEventArgs e)
        {
            var fileNames = (Array)e.Data.GetData(DataFormats.FileDrop);
            if (fileNames != null)
            {
                if (fileNames.Cast<object>().Select(dataItem => new FileInfo(dataItem.ToString())).Any(fileInfo => string.Compare(fileInfo.Extension, ".xml", StringComparison.OrdinalIgnoreCase) != 0 &&
                                                                                                                   string.Compare(fileInfo.Extension, ".modcfg", StringComparison.OrdinalIgnoreCase) != 0 &&
                                                                                                                   string.Compare(fileInfo.Extension, ".modbcf", StringComparison.OrdinalIgnoreCase) != 0))
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }
            }
            e.Effects = DragDropEffects.Move;
        }

        private void MainWindow_OnDrop(object sender, DragEventArgs e)
        {
            try
            {
                var fileNames = (Array)e.Data.GetData(DataFormats.FileDrop);
                // Data that is not a file list is ignored.
                if (fileNames == null) return;
                // The window's DataContext must be a MainViewModel, or the cast throws into the
                // catch below.
                var model = (MainViewModel)((Window)sender).DataContext;
                foreach (var dataItem in fileNames)
                {
                    var fileInfo = new FileInfo(dataItem.ToString());
                    if (string.Compare(fileInfo.Extension, ".xml", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Without a selected provider, a dropped .xml file is skipped without any
                        // message.
                        if (model.ModuleLayoutProvidersView.ViewModel.SelectedProvider != null)
                        {
                            var config = model.ModuleLayoutProvidersView.ViewModel.SelectedProvider.GetModuleLayout(fileInfo.FullName);

                            Locator.OpenConfigurationWithConfirmIfRequired(config.ModuleInfo, () => model.OpenConfiguration(config));
                        }
                    }
                    else if (string.Compare(fileInfo.Extension, ".modcfg", StringComparison.OrdinalIgnoreCase) == 0 ||
                             string.Compare(fileInfo.Extension, ".modbcf", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        model.OpenConfigSettingFromFile(fileInfo.FullName);
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception on any file stops the loop, so the files after it are not opened.
                Locator.VisualController.ShowMessageBox(exception.Message, icon: System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private void aboutButton_OnClick(object sender, RoutedEventArgs e)
        {
            var aboutWindow = new AboutWindow
                              {
                                  Owner = this,
                                  WindowStartupLocation = WindowStartupLocation.CenterOwner
                              };
            aboutWindow.ShowDialog();
        }

        private void ShowLogButton_OnClick(object sender, RoutedEventArgs e) => LogWindow.Instance.Show();
    }
}
