/*
 * Code-behind for the editor's XAML resource dictionary, which the view model creates as its
 * resources.
 */
using System.Windows;

namespace ModuleConfigurator.Plugins.MK32.MK32CellFaultMaskEditor
{
    /// <summary>
    /// Логика взаимодействия для MK32CellFaultMaskEditorView.xaml
    /// </summary>
    public partial class MK32CellFaultMaskEditorView : ResourceDictionary
    {
        public MK32CellFaultMaskEditorView()
        {
            InitializeComponent();
        }
    }
}
