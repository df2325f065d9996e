/*
 * Row item for the table layout that shows one group per row. Each column binds to one of the
 * group's parameters by its position in Parameters.
 */
using ModuleConfigurator.ViewModel;
using System.Collections.Generic;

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
        /// Returns the group's own parameter list, so column index i reaches the group's i-th
        /// parameter.
        /// </summary>
        public List<ParameterViewModel> Parameters => Group.ParameterViewModels;

    }
}
