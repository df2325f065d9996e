/*
 * Holds the group view model it is given, for use as a table group header.
 */
namespace ModuleConfigurator.DefaultPlugins
{
	public class TableGroupHeaderViewModel
	{
		public TableGroupHeaderViewModel(DefaultNodeEditorViewModel viewModel) 
		{
			DefaultNodeEditorViewModel = viewModel;
	}

		public DefaultNodeEditorViewModel DefaultNodeEditorViewModel { get; set; }
}
}
