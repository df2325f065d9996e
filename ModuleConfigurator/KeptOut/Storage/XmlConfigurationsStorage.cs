/*
 * Saves a module layout's parameter values to XML files and reads them back, either into a new
 * layout or into an existing one. Saving shows a DialogSavingGroupsViewModel over the layout's
 * saving groups, and its callback has DialogSavingGroupsResultHandler write a
 * SavingContainerForAddress. Reading starts in DeserializeFileToSavingContainer, which picks the
 * serializer by file extension. LoadConfig then builds a layout from the provider, while
 * ImportToConfiguration fills the given one. Both offer the stored group names in the same dialog
 * and apply values only inside its callback, then report through the passed action. Application
 * settings keep the last saved file and the last load folder between calls.
 */
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.ViewModel;
using ModuleConfigurator.XmlModuleConfigurationsProvider;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ModuleConfigurator.Storage
{
    public static class XmlConfigurationsStorage
    {
        #region savingconfig
        /// <summary>
        /// Writing happens only after the user picks groups in the dialog. The success callback
        /// runs only when the save handler has written the file, not when nothing was selected or
        /// writing failed.
        /// </summary>
        public static void SaveToFile(string fileName, IModuleLayout configuration, Action<SuccessSettingsSavedInfo> successSavedAction)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration");

            // The dialog lists the layout's own saving groups. Nothing is written here: all work
            // happens in the callback once the dialog hands back its selection.
            Locator.VisualController.ShowDialog(new DialogSavingGroupsViewModel(configuration.SavingGroups,
                (x) =>
                {
                    if (!DialogSavingGroupsResultHandler(x, fileName, configuration))
                        return;
                    // The callback may be null; copying it to a local and checking it lets callers
                    // pass no action.
                    var handler = successSavedAction;
                    if (handler != null)
                        handler(new SuccessSettingsSavedInfo(fileName, x.SelectedGroupInfos));
                }, ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_SaveParameters + " " + configuration.ModuleInfo.Name, false));
        }

        public static void SaveAs(IModuleLayout configuration, Action<SuccessSettingsSavedInfo> successSavedAction)
        {
            // Checked before any dialog is shown, so a null layout fails at once instead of inside
            // the save callback.
            if (configuration == null)
                throw new ArgumentNullException("configuration");
            var sfd = new SaveFileDialog
            {
                Title = ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_SaveSetting,
                CheckPathExists = true,
                RestoreDirectory = true
            };

            // The previously saved file is offered as the default only if it still exists on disk;
            // otherwise the dialog opens with no preset name or folder.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.LastSaveFileFullName) &&
                File.Exists(Properties.Settings.Default.LastSaveFileFullName))
            {
                var fileInfo = new FileInfo(Properties.Settings.Default.LastSaveFileFullName);
                sfd.InitialDirectory = fileInfo.Directory.FullName;
                sfd.FileName = fileInfo.Name;
                // For example, a remembered name "plant.cfg" becomes "plant.cfg.modbcf", so a save
                // started here always lands in the address-keyed format that loading recognises by
                // extension.
                if (!sfd.FileName.EndsWith(".modbcf"))
                    sfd.FileName += ".modbcf";
            }

            sfd.Filter = ModuleConfigurator.Properties.Resources.SaveFileSettingsFilter;
            sfd.AddExtension = true;
            sfd.DefaultExt = "modbcf";

            // A cancelled dialog returns without writing and without calling successSavedAction.
            if (sfd.ShowDialog() != DialogResult.OK)
                return;

            // Сохранение в файл
            SaveToFile(sfd.FileName, configuration, successSavedAction);
        }

        /// <summary>
        /// Builds an address-keyed container from the selected groups and writes it to fileName.
        /// Any failure is shown as a red message instead of being thrown, and false is returned.
        /// </summary>
        private static bool DialogSavingGroupsResultHandler(DialogSavingGroupsViewModel dialogSavingGroupsResult, string fileName, IModuleLayout configuration)
        {
            // With no selected groups nothing is written, and false keeps the success callback
            // from running.
            if (dialogSavingGroupsResult.SelectedGroupInfos.Count <= 0)
                return false;

            try
            {
                // Формирование сохраняемого контейнера
                var savingObj = new SavingContainerForAddress(configuration.ModuleInfo.Name)
                {
                    Comment = dialogSavingGroupsResult.Comment,
                    Version = configuration.ModuleInfo.Version
                };

                // Для всех выбранных групп
                foreach (var selectedGroupInfo in dialogSavingGroupsResult.SelectedGroupInfos)
                {
                    // Every selected group name is recorded, even if none of its tag paths
                    // resolve, so the load dialog later lists it.
                    savingObj.GroupNames.Add(selectedGroupInfo.Name);
                    foreach (var tagPath in selectedGroupInfo.TagPaths)
                    {
                        // Each tag path is split on dots before lookup, e.g. "Drive.Motor" becomes
                        // ["Drive", "Motor"]. A path that finds no group is skipped without a
                        // message.
                        var foundGroup =
                            configuration.ParametersGroup.FindParameterGroupByTagPath(tagPath.Split('.'));
                        if (foundGroup != null)
                        {
                            // Several tag paths of one selected group share one saved group, which
                            // is looked up by name and created on first use.
                            var existSavingGroup = savingObj.SavingGroups.Find(x => x.GroupName == selectedGroupInfo.Name);
                            if (existSavingGroup == null)
                            {
                                existSavingGroup = new SavingContainerForAddress.SavingGroupForAddress { GroupName = selectedGroupInfo.Name };
                                savingObj.SavingGroups.Add(existSavingGroup);
                            }

                            // Поочередно для всех параметров работаем
                            foreach (var parameter in foundGroup.GetAllParametersFromParameterGroup())
                            {
                                // Only the last tag segment is kept, e.g. "Drive.Motor.Speed" is
                                // stored as "Speed". The register address is stored beside it, so
                                // loading needs both to pick the parameter.
                                var arrTags = parameter.Tag.Split('.');
                                var tag = arrTags[arrTags.Length - 1];
                                var regAddress = parameter.Register.Address.ToString();

                                // The current value is turned into text by the parameter's base
                                // data type; BytesStringParser.GetValueFromString reverses this
                                // when loading.
                                string parameterValueString = BytesStringParser.GetStringFromValueByType(parameter.DataType.BaseType, parameter.CurrentValue);
                                existSavingGroup.Parameters.Add(new SavingContainerForAddress.TagValuePairForAddress(tag, regAddress, parameterValueString));
                            }
                        }
                    }
                }

                // File.OpenWrite does not truncate an existing file, so deleting first keeps a
                // longer old file from leaving trailing bytes after the new XML.
                if (File.Exists(fileName))
                    File.Delete(fileName);

                using (Stream stream = File.OpenWrite(fileName))
                    (new XmlSerializer(typeof(SavingContainerForAddress))).Serialize(stream, savingObj);

                // The path is remembered only after serialization succeeded, so SaveAs suggests it
                // next time.
                Properties.Settings.Default.LastSaveFileFullName = fileName;
                try
                {
                    // A failed settings save is tried once more. If the second try throws too, the
                    // outer catch shows the error and returns false.
                    Properties.Settings.Default.Save();
                }
                catch
                {
                    Properties.Settings.Default.Save();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every failure while building, writing or remembering the file ends here, and the
                // caller sees only false.
                Locator.VisualController.ShowInfoMessage(new InfoMessageData(
                    string.Format(ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_ErrorSaveSetting, fileName, ex.Message), 
                    EInfoMessageType.Red, EDelayType.NoDelay));
                return false;
            }
        }
#endregion

        #region Loading

        /// <summary>
        /// Десериализация файла в зависимости от его расширения
        /// </summary>
        /// <param name="fileName">Полный путь до файла</param>
        /// <returns>Контейнер с данными загружаемой конфигурации</returns>
        private static ISavingContainer DeserializeFileToSavingContainer(string fileName)
        {
            // A missing or empty path throws instead of showing a message, so callers that do not
            // check existence first must catch this.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                throw new InvalidDataException("FileName is not exist");
            var fileInfo = new FileInfo(fileName);
            ISavingContainer deserializedSavingObject = null;
            using (var fs = File.OpenRead(fileName))
            {
                // FileInfo.Extension includes the dot and the switch compares exactly, so a name
                // ending ".MODBCF" falls to the default branch.
                switch (fileInfo.Extension)
                {
                    case ".modcfg":
                        deserializedSavingObject =
                            (ISavingContainer)(new XmlSerializer(typeof(SavingContainer))).Deserialize(fs);
                        break;
                    case ".modbcf":
                        deserializedSavingObject =
                            (ISavingContainer)(new XmlSerializer(typeof(SavingContainerForAddress))).Deserialize(fs);
                        break;
                    default:
                        // An unknown extension is reported to the user here and null is returned,
                        // so callers just stop without a second message.
                        Locator.VisualController.ShowMessageBox(
                            string.Format(ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_FileIsNotMC, fileInfo.Extension),
                            MessageBoxButton.OK, System.Windows.Forms.MessageBoxIcon.Error, null);
                        return null;
                }
            }
            return deserializedSavingObject;
        }


        /// <summary>
        /// Both file formats follow the same steps: find a matching layout description, create a
        /// layout, flatten its parameters, show the stored groups and apply values in the dialog
        /// callback.
        /// </summary>
        private static void LoadConfig(IModuleLayoutsProvider provider, string fileName, Action<IModuleLayout> loadedAction)
        {
            var deserializedSavingObject = DeserializeFileToSavingContainer(fileName);

            if (deserializedSavingObject == null)
                return;

            if (deserializedSavingObject is SavingContainer)
            {
                var infos = ((XmlConfigurationsProvider)provider).GetModuleLayoutInfosWithOld().Where(x => string.Equals(x.Name, deserializedSavingObject.Model, StringComparison.CurrentCultureIgnoreCase) && x.Version == "0.0.0.1");
                if (!infos.Any())
                {
                    Locator.VisualController.ShowMessageBox(
                        ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_NotExistOldConfig,
                        MessageBoxButton.OK, System.Windows.Forms.MessageBoxIcon.Error, null);
                    return;
                }
                // If several descriptions match, the first one is used.
                var layout = provider.CreateModuleLayout(infos.First());

                // Загрузка
                var allConfigParameters = layout.ParametersGroup.GetAllParametersFromParameterGroup();
                DialogSavingGroupsViewModel samplingSavingGroupsViewModel = null;

                var groups = new List<ISavingGroupInfo>();
                // Groups are offered by the names stored in the file, not by the layout's own
                // groups.
                deserializedSavingObject.GroupNames.ForEach(x => groups.Add(new XmlSavingGroupInfo(x, null)));
                // The dialog variable is declared before it is assigned so the callback can read
                // the dialog's own selection.
                samplingSavingGroupsViewModel = new DialogSavingGroupsViewModel(groups, sample =>
                {
                    // Для всех выбранных групп
                    foreach (var selectedGroup in samplingSavingGroupsViewModel.SelectedGroupInfos)
                    {
                        var savingGroup = (deserializedSavingObject as SavingContainer).SavingGroups.Find(x => x.GroupName == selectedGroup.Name);
                        if (savingGroup != null)
                            foreach (var loadedParam in savingGroup.Parameters)
                            {
                                // Old-format values are matched on the full TagsPath with exact,
                                // case-sensitive equality and assigned without parsing. An
                                // unmatched tag shows a red message and the loop continues.
                                var foundParameter = allConfigParameters.Find(x => x.TagsPath == loadedParam.Tag);
                                if (foundParameter != null)
                                    foundParameter.CurrentValue = loadedParam.Value;
                                else
                                    Locator.VisualController.ShowInfoMessage(new InfoMessageData(
                                        string.Format(ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_ParamWithTagNotExist, loadedParam.Tag), EInfoMessageType.Red, EDelayType.NoDelay,
                                        null, null));
                            }
                    }
                    // Called once after all selected groups are processed, even if no value was
                    // applied.
                    loadedAction(layout);
                }, ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_LoadParameters + " " + layout.ModuleInfo.Name, true);
                samplingSavingGroupsViewModel.Comment = deserializedSavingObject.Comment;
                Locator.VisualController.ShowDialog(samplingSavingGroupsViewModel);
            }
            else if (deserializedSavingObject is SavingContainerForAddress)
            {
                // The address-keyed format matches the model name only, without a version check,
                // and the first match is used.
                var infos = provider.GetModuleLayoutInfos().Where(x => string.Equals(x.Name, deserializedSavingObject.Model, StringComparison.CurrentCultureIgnoreCase));
                if (!infos.Any())
                {
                    Locator.VisualController.ShowMessageBox(
                        ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_NotFoundConfig,
                        MessageBoxButton.OK, System.Windows.Forms.MessageBoxIcon.Error, null);
                    return;
                }
                var layout = provider.CreateModuleLayout(infos.First());
                // When the layout has firmware versions, it is narrowed to the last one in the
                // list before values are applied.
                if (layout.FirmwareVersions.Any())
                    layout = layout.FilterByFirmwareVersion(layout.FirmwareVersions.Last());
                // Загрузка
                var allConfigParameters = layout.ParametersGroup.GetAllParametersFromParameterGroup();
                DialogSavingGroupsViewModel samplingSavingGroupsViewModel = null;

                var groups = new List<ISavingGroupInfo>();
                deserializedSavingObject.GroupNames.ForEach(x => groups.Add(new XmlSavingGroupInfo(x, null)));
                samplingSavingGroupsViewModel = new DialogSavingGroupsViewModel(groups, sample =>
                {
                    // Для всех выбранных групп
                    foreach (var selectedGroupInfo in samplingSavingGroupsViewModel.SelectedGroupInfos)
                    {
                        var serGroup = (deserializedSavingObject as SavingContainerForAddress).SavingGroups.Find(x => x.GroupName == selectedGroupInfo.Name);
                        if (serGroup != null)
                            foreach (var loadedParam in serGroup.Parameters)
                            {
                                try
                                {
                                    // NumberStyles.Integer allows surrounding whitespace and a
                                    // sign. A non-numeric address throws FormatException, which
                                    // the catch below turns into a message for that parameter
                                    // only.
                                    var loadedRegisterAddress = int.Parse(loadedParam.Address, System.Globalization.NumberStyles.Integer);
                                    bool isLoaded = false;
                                    // Linear search for the first parameter whose last tag segment
                                    // equals the stored tag, ignoring case, and whose register
                                    // address equals the stored one. Example: stored "speed" at
                                    // "40" matches "Drive.Speed" on register 40 but not
                                    // "Fan.Speed" on register 41.
                                    foreach (var parameter in allConfigParameters)
                                    {
                                        var arrTags = parameter.Tag.Split('.');
                                        var tag = arrTags[arrTags.Length - 1];
                                        if (string.Equals(tag, loadedParam.Tag, StringComparison.CurrentCultureIgnoreCase) &&
                                            parameter.Register.Address == loadedRegisterAddress)
                                        {
                                            try
                                            {
                                                parameter.CurrentValue =
                                                            BytesStringParser.GetValueFromString(
                                                                parameter.DataType.BaseType, loadedParam.Value);
                                            }
                                            catch
                                            {
                                                // A value that cannot be parsed leaves the parameter
                                                // cleared to null, and the rethrow adds the
                                                // parameter name to the message shown below.
                                                parameter.CurrentValue = null;
                                                throw new System.InvalidOperationException("Название параметра: '" + parameter.Name + "'.");
                                            }

                                            isLoaded = true;
                                            break;
                                        }
                                    }

                                    if (!isLoaded)
                                    {
                                        // Reached when no parameter has both the tag and the
                                        // address, e.g. when the layout was narrowed to a firmware
                                        // version without that register.
                                        throw new System.InvalidOperationException("Параметр с тегом " + loadedParam.Tag + " не найден.");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Each stored parameter is handled on its own, so one bad
                                    // entry does not stop the rest of the group.
                                    Locator.VisualController.ShowInfoMessage(new InfoMessageData("Ошибка загрузки параметра с тэгом " + loadedParam.Tag + ". " + ex.Message, EInfoMessageType.Red, EDelayType.NoDelay, null, null));
                                }
                            }
                    }

                    loadedAction(layout);

                }, ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_LoadParameters + " " + layout.ModuleInfo.Name, true);
                samplingSavingGroupsViewModel.Comment = deserializedSavingObject.Comment;
                Locator.VisualController.ShowDialog(samplingSavingGroupsViewModel);
            }
        }

        /// <summary>
        /// Only the existence check is handled here. Exceptions from reading or deserializing the
        /// file reach the caller.
        /// </summary>
        public static void LoadFromFile(string fileName, IModuleLayoutsProvider provider, Action<IModuleLayout> loadedAction)
        {
            if (File.Exists(fileName))
            {
                LoadConfig(provider, fileName, loadedAction);
            }
            else
            {
                string message = ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_FileNotExist;
                // If the resource string is null, no message is shown at all.
                if (message != null)
                    Locator.VisualController.ShowMessageBox(string.Format(message, fileName),
                        MessageBoxButton.OK, System.Windows.Forms.MessageBoxIcon.Error, null);
            }
        }

        /// <summary>
        /// Loads each selected file on its own with LoadConfig, so one file's layout and dialog do
        /// not depend on another's.
        /// </summary>
        public static void Load(IModuleLayoutsProvider provider, Action<IModuleLayout, string> loadedAction)
        {
            var ofd = new OpenFileDialog
            {
                Title = ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_OpeningFilesSetting,
                CheckPathExists = true,
                RestoreDirectory = true,
                Multiselect = true
            };

            var loadDir = Properties.Settings.Default.LastLoadDir;
            // The remembered folder is used only if it still exists; otherwise the dialog's own
            // default applies.
            if (Directory.Exists(loadDir))
            {
                var dirInfo = new DirectoryInfo(loadDir);
                if (dirInfo.Exists)
                    ofd.InitialDirectory = dirInfo.FullName;
            }

            ofd.Filter = ModuleConfigurator.Properties.Resources.LoadFileSettingsFilter;

            if (ofd.ShowDialog((IWin32Window)System.Windows.Application.Current.MainWindow) == DialogResult.OK)
            {
                foreach (var fileName in ofd.FileNames)
                {
                    try
                    {
                        // Each file name is passed along with its layout to tell the results
                        // apart. The values are loaded when the groups dialog is answered, after
                        // Load has returned, so the folder is remembered there; only the first
                        // selected file's directory is remembered.
                        LoadConfig(provider, fileName, (c) =>
                        {
                            Properties.Settings.Default.LastLoadDir = (new FileInfo(ofd.FileNames[0])).Directory.FullName;
                            loadedAction(c, fileName);
                        });
                    }
                    catch (Exception e)
                    {
                        // A file that throws is reported to loadedAction as (null, null) before
                        // the message box, and the loop still tries the remaining files.
                        loadedAction(null, null);
                        Locator.VisualController.ShowMessageBox(
                            string.Format(ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_FileIsNotBeOpen, fileName, e.Message), MessageBoxButton.OK,
                            System.Windows.Forms.MessageBoxIcon.Error, null);
                    }
                }
            }
        }

        public static void ImportToConfiguration(IModuleLayout configuration, string fileName, Action importCompleted)
        {
            // Unlike LoadConfig, no layout is created: values go into the passed configuration,
            // and importCompleted signals the end.
            var deserializedSavingObject = DeserializeFileToSavingContainer(fileName);
            if (deserializedSavingObject == null)
                return;
            // Проверка совпадения наименования устройства
            if (!string.Equals(configuration.ModuleInfo.Name, deserializedSavingObject.Model,
                StringComparison.CurrentCultureIgnoreCase))
            {
                Locator.VisualController.ShowMessageBox(
                    string.Format(ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_FileIsNotImport, deserializedSavingObject.Model, configuration.ModuleInfo.Name),
                    MessageBoxButton.OK, System.Windows.Forms.MessageBoxIcon.Error, null);
                return;
            }

            // Для поддержки старого файла
            if (deserializedSavingObject is SavingContainer)
            {
                if (configuration.ModuleInfo.Version != "0.0.0.1")
                {
                    Locator.VisualController.ShowMessageBox("Старый файл настроек " + deserializedSavingObject.Model + " нельзя импортировать в новую конфигурацию " + configuration.ModuleInfo.Name, 
                        MessageBoxButton.OK, System.Windows.Forms.MessageBoxIcon.Error, null);
                    return;
                }

                // Загрузка
                var allConfigParameters = configuration.ParametersGroup.GetAllParametersFromParameterGroup();
                DialogSavingGroupsViewModel samplingSavingGroupsViewModel = null;

                var groups = new List<ISavingGroupInfo>();
                deserializedSavingObject.GroupNames.ForEach(x => groups.Add(new XmlSavingGroupInfo(x, null)));
                samplingSavingGroupsViewModel = new DialogSavingGroupsViewModel(groups, sample =>
                {
                    // Для всех выбранных групп
                    foreach (var selectedGroup in samplingSavingGroupsViewModel.SelectedGroupInfos)
                    {
                        var samp = (deserializedSavingObject as SavingContainer).SavingGroups.Find(x => x.GroupName == selectedGroup.Name);
                        if (samp != null)
                            foreach (var loadedParam in samp.Parameters)
                            {
                                // Here the old format is matched on the parameter's Tag with exact
                                // equality, not on TagsPath as in LoadConfig.
                                var foundParameter = allConfigParameters.Find(x => x.Tag == loadedParam.Tag);
                                if (foundParameter != null)
                                    foundParameter.CurrentValue = loadedParam.Value;
                                else
                                    Locator.VisualController.ShowInfoMessage(new InfoMessageData("Параметр с тэгом " + loadedParam.Tag + " не найден в текущей конфигурации", EInfoMessageType.Red, EDelayType.NoDelay,
                                        null, null));
                            }
                    }

                    // Runs once after all selected groups, whether or not any value was found.
                    importCompleted();
                }, ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_LoadParameters + " " + configuration.ModuleInfo.Name, true);
                samplingSavingGroupsViewModel.Comment = deserializedSavingObject.Comment;
                Locator.VisualController.ShowDialog(samplingSavingGroupsViewModel);
            }
            else if (deserializedSavingObject is SavingContainerForAddress)
            {
                // Загрузка
                var allConfigParameters = configuration.ParametersGroup.GetAllParametersFromParameterGroup();
                DialogSavingGroupsViewModel samplingSavingGroupsViewModel = null;

                var groups = new List<ISavingGroupInfo>();
                deserializedSavingObject.GroupNames.ForEach(x => groups.Add(new XmlSavingGroupInfo(x, null)));
                samplingSavingGroupsViewModel = new DialogSavingGroupsViewModel(groups, sample =>
                {
                    // Для всех выбранных групп
                    foreach (var selectedGroupInfo in samplingSavingGroupsViewModel.SelectedGroupInfos)
                    {
                        var serGroup = (deserializedSavingObject as SavingContainerForAddress).SavingGroups.Find(x => x.GroupName == selectedGroupInfo.Name);
                        if (serGroup != null)
                            foreach (var loadedParam in serGroup.Parameters)
                            {
                                try
                                {

                                    // Same tag and address matching as in LoadConfig, e.g. "Speed"
                                    // at "40" needs a parameter whose last segment is "speed" in
                                    // any case and whose register address is 40.
                                    var loadedRegisterAddress = int.Parse(loadedParam.Address, System.Globalization.NumberStyles.Integer);
                                    bool isLoaded = false;
                                    foreach (var parameter in allConfigParameters)
                                    {
                                        var arrTags = parameter.Tag.Split('.');
                                        var tag = arrTags[arrTags.Length - 1];
                                        if (string.Equals(tag, loadedParam.Tag, StringComparison.CurrentCultureIgnoreCase) &&
                                            parameter.Register.Address == loadedRegisterAddress)
                                        {
                                            try
                                            {
                                                parameter.CurrentValue =
                                                            BytesStringParser.GetValueFromString(
                                                                parameter.DataType.BaseType, loadedParam.Value);
                                            }
                                            catch
                                            {
                                                // The parameter is left cleared to null when the
                                                // stored text cannot be parsed for its type.
                                                parameter.CurrentValue = null;
                                                throw new System.InvalidOperationException("Название параметра: '" + parameter.Name + "'.");
                                            }

                                            isLoaded = true;
                                            break;
                                        }
                                    }

                                    if (!isLoaded)
                                    {
                                        // If the resource string is null, the exception carries an
                                        // empty message.
                                        string message = ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_ValueIsNotLoad;
                                        throw new InvalidOperationException(
                                            message != null ? string.Format(message, loadedParam.Tag) : "");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Unlike LoadConfig, a failed parameter is shown in orange
                                    // with a delay and also logged with its tag and address.
                                    Locator.VisualController.ShowInfoMessage(new InfoMessageData("Ошибка загрузки параметра с тэгом " + loadedParam.Tag + ". " + ex.Message, EInfoMessageType.Orange, EDelayType.OnLargeDelay,
                                        null, null));
                                    NLog.LogManager.GetLogger(typeof(XmlConfigurationsStorage).FullName).Error("Ошибка загрузки параметра с тэгом " + loadedParam.Tag + " адрес " + loadedParam.Address + ".");
                                }
                            }
                    }
                    // Called after every selected group has been processed, including when each of
                    // their parameters failed.
                    importCompleted();
                }, ModuleConfigurator.Properties.Resources.XmlConfigurationsStorage_LoadParameters + " " + configuration.ModuleInfo.Name, true);
                samplingSavingGroupsViewModel.Comment = deserializedSavingObject.Comment;
                Locator.VisualController.ShowDialog(samplingSavingGroupsViewModel);
            }
        }
        #endregion
    }
}
