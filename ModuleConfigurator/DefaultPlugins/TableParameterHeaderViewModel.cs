/*
 * Header content that presents one parameter, used as a row or column header of the table.
 */
using ModuleConfigurator.ViewModel;

namespace ModuleConfigurator.DefaultPlugins
{
    public class TableParameterHeaderViewModel
    {
        public TableParameterHeaderViewModel(ParameterViewModel viewModel) {
            ParameterViewModel = viewModel;
        }

        public ParameterViewModel ParameterViewModel { get; set; }
    }
}
