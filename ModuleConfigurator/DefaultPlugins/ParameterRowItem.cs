/*
 * Row item for the table layout that shows one parameter position per row. The builder fills
 * Parameters with one entry per group, in column order.
 */
using ModuleConfigurator.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace ModuleConfigurator.DefaultPlugins
{
    public class ParameterRowItem
    {
        public ParameterRowItem(ParameterViewModel parameterViewModel)
        {
            TableParameterHeader = new TableParameterHeaderViewModel(parameterViewModel);
            Parameters = new List<ParameterViewModel>();
        }

        public TableParameterHeaderViewModel TableParameterHeader { get; set; }

        public List<ParameterViewModel> Parameters { get; set; }
        /// <summary>
        /// Used as the grouping key for rows; it comes from the first group's parameter and is null
        /// while Parameters is empty.
        /// </summary>
        public string GroupName => Parameters.FirstOrDefault()?.GroupName;
    }
}
