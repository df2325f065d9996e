using System.Collections.Generic;
using System.Linq;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.ConfigurationFirmwareVersionsComparer
{
    /// <summary>
    /// Compares what two firmware versions of a layout may see. It reads the availability of the
    /// items and leaves the layout and its data types as they are.
    /// </summary>
    public class FirmwareVersionsComparer
    {
        private IModuleLayout configuration;

        public void SetConfiguration(IModuleLayout configuration)
        {
            this.configuration = configuration;
        }

        public FirmwareVersionsCompareResult Compare(IVersion oldVersion, IVersion newVersion)
        {
            var oldParameters = new List<IParameter>();
            var oldCommands = new List<IModuleCommand>();
            var newParameters = new List<IParameter>();
            var newCommands = new List<IModuleCommand>();
            CollectAvailable(configuration.ParametersGroup, oldVersion.Version, oldParameters, oldCommands);
            CollectAvailable(configuration.ParametersGroup, newVersion.Version, newParameters, newCommands);

            var result = new FirmwareVersionsCompareResult();
            result.NewParameters.AddRange(newParameters.Except(oldParameters));
            result.OldParameters.AddRange(oldParameters.Except(newParameters));
            result.ChangedParameters.AddRange(newParameters.Intersect(oldParameters).Where(x => !x.DataType.IsEqualByVersion(oldVersion, newVersion)));
            result.NewCommands.AddRange(newCommands.Except(oldCommands));
            result.OldCommands.AddRange(oldCommands.Except(newCommands));
            return result;
        }

        /// <summary>
        /// A group without a checker, or not available, hides all that it holds (as the layout's
        /// firmware filter does).
        /// </summary>
        private static void CollectAvailable(IParameterGroup group, double version, List<IParameter> parameters, List<IModuleCommand> commands)
        {
            if (group?.FirmWareAvailabilityChecker == null || !group.FirmWareAvailabilityChecker.Check(version)) return;
            parameters.AddRange(group.Parameters.Where(x => x.FirmWareAvailabilityChecker.Check(version)));
            commands.AddRange(group.Commands.Where(x => x.FirmWareAvailabilityChecker.Check(version)));
            foreach (var childGroup in group.ChildGroups)
                CollectAvailable(childGroup, version, parameters, commands);
        }
    }
}
