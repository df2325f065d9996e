using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace ModuleConfigurator
{
    public partial class AboutWindow
    {
        public AboutWindow() =>
            InitializeComponent();

        private void okButton_OnClick(object sender, RoutedEventArgs e) =>
            DialogResult = true;

        public string AssemblyVersion
        {
            // This is the file version from the file's version resource, not the assembly version
            // attribute.
            get => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }
        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly()
                    .GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

                // An absent attribute yields an empty string, and only the first match is read.
                return attributes.Length == 0 ? "" : ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly()
                    .GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);

                return attributes.Length == 0 ? "" : ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        public string History
        {
            get
            {
                string fileName = Properties.Resources.AboutWindow_HistoryFileName;
                // With no configured name this returns null, while a missing file returns an empty
                // string.
                if (fileName == null) 
                    return null;

                // The path is the assembly's folder joined to the name with a backslash.
                string pathfileName = Directory.GetParent(Assembly.GetExecutingAssembly().Location) + "\\" + fileName;
                return File.Exists(pathfileName) ? File.ReadAllText(pathfileName) : "";
            }
        }
    }
}
