/*
 * Holds one table row keyed by a parameter: a header built from that parameter plus a separate
 * list of parameter view models.
 */
using System.Collections.Generic;
using System.Linq;
using ModuleConfigurator.ViewModel;

namespace ModuleConfigurator.DefaultPlugins
{
	public class ParameterRowItem
	{
		public ParameterRowItem(ParameterViewModel parameterViewModel)
		{
			TableParameterHeader = new TableParameterHeaderViewModel(parameterViewModel);
			// The constructor puts nothing in this list.
			Parameters = new List<ParameterViewModel>();
		}

		public TableParameterHeaderViewModel TableParameterHeader { get; set; }

		public List<ParameterViewModel> Parameters { get; set; }

		/// <summary>
		/// Null when the list is empty.
		/// </summary>
		public string GroupName => Parameters.FirstOrDefault()?.GroupName;
	}
}
