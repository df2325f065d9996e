using ModuleConfigurator.ViewModel;

namespace ModuleConfigurator.DefaultPlugins
{
    /// <summary>
    /// Header content for a group; the view's typed data template renders its group's Name.
    /// </summary>
    public class TableGroupHeaderViewModel
    {
        public TableGroupHeaderViewModel(DefaultNodeEditorViewModel viewModel) {
            DefaultNodeEditorViewModel = viewModel;
        }

        public DefaultNodeEditorViewModel DefaultNodeEditorViewModel { get; set; }
    }
}
