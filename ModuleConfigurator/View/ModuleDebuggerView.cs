using System.Windows;

namespace ModuleConfigurator.View
{
    /// <summary>
    /// Логика взаимодействия для ModuleDebuggerView.xaml
    /// </summary>
    public partial class ModuleDebuggerView : ResourceDictionary
    {
        /// <summary>
        /// Code-behind for a resource dictionary; InitializeComponent loads its XAML.
        /// </summary>
        public ModuleDebuggerView()
        {
            InitializeComponent();
        }
    }
}
