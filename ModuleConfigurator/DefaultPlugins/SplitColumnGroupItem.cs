/*
 * One page of the split table: a display label and the groups shown together.
 */
using ModuleConfigurator.Common.MVVM;
using System.Collections.Generic;

namespace ModuleConfigurator.DefaultPlugins
{
    public class SplitColumnGroupItem : ViewModelBase
    {
        public string Name { get; set; }

        public List<DefaultNodeEditorViewModel> ParameterGroupViewModels { get; set; }
    }
}
