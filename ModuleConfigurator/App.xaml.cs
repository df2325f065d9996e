using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows;
using ModuleConfigurator.Properties;

namespace ModuleConfigurator
{
    /// <summary>
    /// The application: StartupUri opens MainWindow, the view dictionaries are merged in App.xaml.
    /// </summary>
    public partial class App : Application
    {
        static App()
        {
            // BytesStringParser reads and writes strings in code page 1251.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// The language of the resources: set, it applies to the UI from then on and is kept in the
        /// settings for the next start.
        /// </summary>
        public static CultureInfo Language
        {
            get => Thread.CurrentThread.CurrentUICulture;
            set
            {
                CultureInfo.DefaultThreadCurrentUICulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                Settings.Default.Localization = value;
            }
        }
    }
}
