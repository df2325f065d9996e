using System.Collections.Generic;

namespace ModuleConfigurator.ViewModel
{
    /// <summary>
    /// Layouts of one equipment kind, shown as one group of the module list.
    /// </summary>
    public class EquipmentGroup
    {
        public string GroupName { get; set; }

        public List<ModuleConfigurationInfoViewModel> ConfigurationInfos { get; set; }
    }
}
