/*
 * Code-behind for a resource dictionary; its constructor only loads the XAML.
 */
using System.Windows;

namespace ModuleConfigurator.View
{
    public partial class ReportDialogView : ResourceDictionary
    {
        public ReportDialogView()
        {
            InitializeComponent();
        }
     }
}
