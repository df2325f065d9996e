/*
 * Wraps one group view model as a table row: it pairs the group with a header model and exposes
 * the group's parameters.
 */
using System.Collections.Generic;
using ModuleConfigurator.ViewModel;

namespace ModuleConfigurator.DefaultPlugins
{
	public class GroupRowItem
	{
		public GroupRowItem(DefaultNodeEditorViewModel group)
		{
			Group = group;
			TableGroupHeader = new TableGroupHeaderViewModel(Group);
		}

		public DefaultNodeEditorViewModel Group { get; }

		public TableGroupHeaderViewModel TableGroupHeader { get; set; }

		/// <summary>
		/// Returns the group's own list rather than a copy.
		/// </summary>
		public List<ParameterViewModel> Parameters => Group.ParameterViewModels;
	}
}
