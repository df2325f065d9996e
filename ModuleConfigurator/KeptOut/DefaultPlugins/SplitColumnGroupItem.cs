/*
 * Pairs a name with a list of group view models; neither setter raises notifications.
 */
using System.Collections.Generic;
using ModuleConfigurator.Common.MVVM;

namespace ModuleConfigurator.DefaultPlugins
{
	public class SplitColumnGroupItem : ViewModelBase
	{
		public string Name { get; set; }

		public List<DefaultNodeEditorViewModel> ParameterGroupViewModels { get; set; }
		}
}
