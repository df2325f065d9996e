/*
 * Hosts the table editor; the view model is assigned before the XAML loads, and the property
 * raises no change notification.
 */
using System.Windows.Controls;

namespace ModuleConfigurator.DefaultPlugins
{
    public partial class TableNodeEditorView : UserControl
    {
        public TableNodeEditorView(TableNodeEditorViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
        }

        #region Public Properties And Ficlds
        public TableNodeEditorViewModel ViewModel { get; set; }
        #endregion
    }
}
