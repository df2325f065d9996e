using System.Collections.Generic;
using ModuleConfigurator.Interfaces;

namespace ModuleConfigurator.Storage
{
    /// <summary>
    /// Данные об успешном сохранении настроек в файле
    /// </summary>
    public class SuccessSettingsSavedInfo
    {
        /// <summary>
        /// Takes the caller's list as given and stores that reference, so later changes to it show
        /// through SavedGroupInfos.
        /// </summary>
        public SuccessSettingsSavedInfo(string fileName, List<ISavingGroupInfo> savedGroupInfos)
        {
            this.FileName = fileName;
            this.SavedGroupInfos = savedGroupInfos;
        }

        /// <summary>
        /// Имя файла
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Сохраненные данные групп
        /// </summary>
        public List<ISavingGroupInfo> SavedGroupInfos { get; set; }
    }
}
