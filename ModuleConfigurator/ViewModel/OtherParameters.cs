/*
 * Describes a saving group whose name is read from the OtherParameters resource string and which
 * lists no tag paths.
 */
namespace ModuleConfigurator.ViewModel
{
    using Interfaces;
    using System.Collections.Generic;

    public class OtherParameters : ISavingGroupInfo
    {
        public static string OtherParametersSavingGroupName = Properties.Resources.OtherParameters;

        public string Name => OtherParameters.OtherParametersSavingGroupName;

        public IEnumerable<string> TagPaths
        {
            get
            {
                // Ends at once, so enumeration yields zero tag paths.
                yield break;
            }
        }
    }
}
