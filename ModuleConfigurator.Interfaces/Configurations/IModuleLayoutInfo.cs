/*
 * Describes a module layout, lists its available communications and holds a settable choice of the
 * selected one.
 */
using System.Collections.Generic;

namespace ModuleConfigurator.Interfaces.Configurations
{
    public interface IModuleLayoutInfo
    {
        string Name { get; }

        string EquipmentName { get; }

        string Description { get; }

        object IconName { get; }

        string Version { get; }

        IEnumerable<ICommunicationInfo> Communications { get; }

        ICommunicationInfo SelectedCommunication { get; set; }
    }
}
