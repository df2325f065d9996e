using Calvotro.ModuleConfigurator.Common.MVVM;
using Calvotro.ModuleConfigurator.Interfaces.Configurations;
using Calvotro.ModuleConfigurator.ViewModel;

namespace Calvotro.ModuleConfigurator.DefaultPlugins
{
	/// <summary>
	/// Header data for a table row of one parameter.
	/// </summary>
	public class TableParameterHeaderViewModel
	{
		public TableParameterHeaderViewModel(ParameterViewModel viewModel)
		{
			ParameterViewModel = viewModel;
	}

		public ParameterViewModel ParameterViewModel { get; set; }
	}
}
