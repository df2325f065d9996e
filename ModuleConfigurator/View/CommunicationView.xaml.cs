/*
 * Code-behind for a XAML resource dictionary; its constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Threading;
using ModuleConfigurator.Common.MVVM;

namespace ModuleConfigurator.View
{
    public partial class CommunicationView : ResourceDictionary
    {
        public CommunicationView()
        {
            InitializeComponent();
        }
    }
}
