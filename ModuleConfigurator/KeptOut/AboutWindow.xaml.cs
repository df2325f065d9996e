using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ModuleConfigurator
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        public string AssemblyVersion
        {
            get
            {
                // This is the file version resource of the executable, which can differ from the
                // assembly version.
                return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
        }

         public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                return attributes.Length == 0 ? "" : ((AssemblyCopyrightAttribute) attributes[0]).Copyright;
            }
        }

        private void OK_Button_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window. This only works when it was opened with
            // ShowDialog.
            DialogResult = true;
        }
    }
}
