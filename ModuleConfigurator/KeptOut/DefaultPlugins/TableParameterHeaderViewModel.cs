/*
 * Holds one parameter view model as a table parameter header; ParameterRowItem builds one for each
 * row from its constructor argument.
 */
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.ViewModel;

namespace ModuleConfigurator.DefaultPlugins
{
	public class TableParameterHeaderViewModel
	{
		public TableParameterHeaderViewModel(ParameterViewModel viewModel)
		{
			ParameterViewModel = viewModel;
	}

		public ParameterViewModel ParameterViewModel { get; set; }
	}
}
