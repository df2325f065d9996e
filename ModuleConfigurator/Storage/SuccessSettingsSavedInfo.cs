/*
 * Pairs the name of a saved settings file with the group infos saved to it; both are kept as given
 * and can be replaced later.
 */
using System.Collections.Generic;
using ModuleConfigurator.Interfaces;

namespace ModuleConfigurator.Storage
{
    public class SuccessSettingsSavedInfo
    {
        public SuccessSettingsSavedInfo(string fileName, List<ISavingGroupInfo> savedGroupInfos)
        {
            FileName = fileName;
            SavedGroupInfos = savedGroupInfos;
        }
        public string FileName { get; set; }
        public List<ISavingGroupInfo> SavedGroupInfos { get; set; }
    }
}
