using System.Collections.Generic;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.ConfigurationFirmwareVersionsComparer
{
    /// <summary>
    /// What differs between an old and a new firmware version of a layout.
    /// </summary>
    public class FirmwareVersionsCompareResult
    {
        /// <summary>
        /// Parameters only the new version has.
        /// </summary>
        public List<IParameter> NewParameters { get; } = new List<IParameter>();

        /// <summary>
        /// Parameters only the old version has.
        /// </summary>
        public List<IParameter> OldParameters { get; } = new List<IParameter>();

        /// <summary>
        /// Parameters of both versions whose data type differs between them (e.g. enum values).
        /// </summary>
        public List<IParameter> ChangedParameters { get; } = new List<IParameter>();

        public List<IModuleCommand> NewCommands { get; } = new List<IModuleCommand>();

        public List<IModuleCommand> OldCommands { get; } = new List<IModuleCommand>();
    }
}
