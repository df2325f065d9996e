/*
 * Saves a module layout's parameter values to XML files and loads them back, either into a new
 * layout built from a provider or into a layout the caller already has. Saving goes from SaveAs
 * (file dialog) to SaveToFile (group dialog), whose callback runs DialogSavingGroupsResultHandler
 * to collect each chosen group's parameters as tag, hex address and value and serialize them.
 * Loading starts in DeserializeFileToSavingContainer, which picks the container type by file
 * extension. LoadConfig (used by Load and LoadFromFile) and ImportToConfiguration then show a
 * group dialog whose callback writes the stored values into parameters and calls the completion
 * action. Settings.Default remembers the last saved file and the last load folder between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Properties;
using ModuleConfigurator.XmlModuleConfigurationsProvider;
using ModuleConfigurator.XmlModuleConfigurationsProviderDataTypes.DataTypes;
using ModuleConfigurator.ViewModel;
using NLog;

namespace ModuleConfigurator.Storage
{
    /// <summary>
    /// Сохранение/загрузка конфигурации в xml.
    /// </summary>
    public static class XmlConfigurationsStorage
    {
        #region SaveSettings

        /// <summary>
        /// Checks the configuration before any dialog is built. The dialog offers
        /// configuration.SavingGroups and is titled with the save text followed by the module name.
        /// The file is written only inside the dialog callback, not here.
        /// </summary>
        public static void SaveToFile(string fileName, IModuleLayout configuration, Action<SuccessSettingsSavedInfo> successSavedAction)
        {
            if (configuration == null) { throw new ArgumentNullException("configuration"); }
            var savingGroupsDialog = new DialogSavingGroupsViewModel(configuration.SavingGroups, r =>
            {
                // Success is reported only when the handler has written the file; after a failed
                // write the changes stay unsaved.
                if (DialogSavingGroupsResultHandler(r, fileName, configuration) && successSavedAction != null) successSavedAction(new SuccessSettingsSavedInfo(fileName, r.SelectedGroupInfos));
            }, Resources.XmlConfigurationsStorage_SaveParameters + " " + configuration.ModuleInfo.Name, false);
            Locator.VisualController.ShowDialog(savingGroupsDialog);
        }

        /// <summary>
        /// Lets the user pick a target file and passes it on to SaveToFile. The null check comes
        /// first, so a null configuration throws before the file dialog opens.
        /// </summary>
        public static void SaveAs(IModuleLayout configuration, Action<SuccessSettingsSavedInfo> successSavedAction)
        {
            if (configuration == null) { throw new ArgumentNullException("configuration"); }
            var fileSaveDialog = new SaveFileDialog()
                {
                    Title = Resources.XmlConfigurationsStorage_SaveSetting,
                    CheckPathExists = true,
                    RestoreDirectory = true,
                };

            // The dialog starts at the last saved file's folder and name only if that file still
            // exists. Otherwise the dialog keeps its own defaults.
            if (!string.IsNullOrEmpty(Settings.Default.LastSaveFileFullName) && File.Exists(Settings.Default.LastSaveFileFullName))
            {
                var info = new FileInfo(Settings.Default.LastSaveFileFullName);
                fileSaveDialog.InitialDirectory = info.Directory.FullName;
                fileSaveDialog.FileName = info.Name;
                // The test is case-sensitive, so only a lowercase ".modbcf" ending is left
                // unchanged.
                if (!fileSaveDialog.FileName.EndsWith(".modbcf"))
                {
                    fileSaveDialog.FileName += ".modbcf";
                }
            }

            fileSaveDialog.Filter = Resources.SaveFileSettingsFilter;
            // With AddExtension and DefaultExt, a typed name without an extension gets ".modbcf".
            // New saves are therefore in the address-based format that
            // DeserializeFileToSavingContainer picks by extension.
            fileSaveDialog.AddExtension = true;
            fileSaveDialog.DefaultExt = "modbcf";
            // Any result other than OK, such as Cancel, returns without calling SaveToFile, so
            // nothing is written and successSavedAction is not called.
            if(!(fileSaveDialog.ShowDialog() == DialogResult.OK))
            {
                return;
            }

            SaveToFile(fileSaveDialog.FileName, configuration, successSavedAction);
        }

        /// <summary>
        /// Returns true only after the file is written and the settings are saved. An empty
        /// selection returns false at once, with no file change and no message.
        /// </summary>
        private static bool DialogSavingGroupsResultHandler(DialogSavingGroupsViewModel dialogSavingGroupsResult, string fileName, IModuleLayout configuration)
        {
            if (dialogSavingGroupsResult.SelectedGroupInfos.Count <= 0) { return false; }
            try
            {
                // The file records the module name as its model, the comment typed in the dialog
                // and the module version. The loaders later compare the model with layout names,
                // ignoring case.
                var savingContainer = new SavingContainerForAddress(configuration.ModuleInfo.Name)
                    {
                        Comment = dialogSavingGroupsResult.Comment,
                        Version = configuration.ModuleInfo.Version
                    };

                foreach (var selectedGroup in dialogSavingGroupsResult.SelectedGroupInfos)
                {
                    // The group name is recorded once per selected group even when none of its tag
                    // paths resolves. A file can therefore list a name with no saved group, and
                    // the loaders skip such names through their null checks.
                    savingContainer.GroupNames.Add(selectedGroup.Name);
                    foreach (var tagPath in selectedGroup.TagPaths)
                    {
                        // The tag path is split on dots and searched from index 0; for example
                        // "A.B.C" becomes ["A","B","C"]. A path that finds no group is skipped
                        // without a message.
                        var group = configuration.ParametersGroup.FindParameterGroupByTagPath(tagPath.Split(new char[] {'.'}), 0);
                        if (group == null) { continue; }
                        // All resolved tag paths of one selected group share a single saved group,
                        // created on the first resolved path. Names are compared with ==, so the
                        // match is ordinal and case-sensitive.
                        var savingGroup = savingContainer.SavingGroups.Find(x => x.GroupName == selectedGroup.Name);
                        if (savingGroup == null)
                        {
                            savingGroup = new SavingContainerForAddress.SavingGroupForAddress { GroupName = selectedGroup.Name };
                            savingContainer.SavingGroups.Add(savingGroup);
                        }
                        foreach (var param in group.GetAllParametersFromParameterGroup())
                        {
                            var tags = param.Tag.Split(new[] { '.' });
                            // Only the last tag segment is kept, so "Net.Port.Speed" is saved as
                            // "Speed". On load, the address is what tells apart parameters that
                            // share a last segment.
                            var tag = tags[tags.Length - 1];
                            // "X4" writes the register address in uppercase hex with at least four
                            // digits: 10 becomes "000A" and 0x1F2A3 becomes "1F2A3". The loaders
                            // parse it back with AllowHexSpecifier.
                            var addres = param.Register.Address.ToString("X4");
                            // The value is turned into text according to the data type's BaseType.
                            // The address-based loaders convert it back with GetValueFromString
                            // using the same BaseType.
                            var value = BytesStringParser.GetStringFromValueByType(param.DataType.BaseType, param.CurrentValue);
                            savingGroup.Parameters.Add(new SavingContainerForAddress.TagValuePairForAddress(tag, addres, value));
                        }
                    }
                }

                // File.OpenWrite does not truncate an existing file. Without the delete, a shorter
                // new document would leave the old file's trailing bytes behind and the XML would
                // be invalid.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                using (Stream stream = File.OpenWrite(fileName))
                {
                    var ser = new XmlSerializer(typeof(SavingContainerForAddress));
                    ser.Serialize(stream, savingContainer);
                }
                // Set only after a successful write. SaveAs uses it next time for the dialog's
                // starting folder and name, and Save persists it.
                Settings.Default.LastSaveFileFullName = fileName;
                Settings.Default.Save();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while collecting or writing the values is reported to the user, and
                // SaveToFile then reports no success.
                Locator.VisualController.ShowInfoMessage(new InfoMessageData(
                    string.Format(Resources.XmlConfigurationsStorage_ErrorSaveSetting, fileName, ex.Message), EInfoMessageType.Error, EDelayType.Medium));
                return false;
            }
        }

        /// <summary>
        /// Throws InvalidDataException for a null, empty or missing name. Returns null for an
        /// unknown extension, after a message box. Errors from XmlSerializer, such as malformed
        /// XML, are not caught here and reach the caller.
        /// </summary>
        private static ISavingContainer DeserializeFileToSavingContainer(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                throw new InvalidDataException("FileName is not exist");
            }
            var fileInfo = new FileInfo(fileName);
            // Stays null only on the default branch, which has already returned.
            ISavingContainer savingContainer = null;
            using (Stream stream = File.OpenRead(fileName))
            {
                // The format is chosen by extension only, in any case. ".modcfg" holds the older
                // tag-based container and ".modbcf" holds the address-based one. Any other
                // extension shows a message and returns null.
                switch (fileInfo.Extension.ToLowerInvariant())
                {
                    case ".modcfg":
                        var serOld = new XmlSerializer(typeof(SavingContainer));
                        savingContainer = (SavingContainer)serOld.Deserialize(stream);
                        break;
                    case ".modbcf":
                        var ser = new XmlSerializer(typeof(SavingContainerForAddress));
                        savingContainer = (SavingContainerForAddress)ser.Deserialize(stream);
                        break;
                    default:
                        string message = string.Format(Resources.XmlConfigurationsStorage_FileIsNotMC, fileInfo.Extension);
                        Locator.VisualController.ShowMessageBox(message, MessageBoxButton.OK, MessageBoxIcon.Hand, null);
                        return null;
                }
            }
            return savingContainer;
        }

        /// <summary>
        /// Builds a new layout from the provider for the file's model, shows the group dialog, and
        /// in its callback writes the chosen groups' values and passes that layout to loadedAction.
        /// If the file gives null or no layout matches, loadedAction is never called.
        /// Deserialization errors propagate to the caller.
        /// </summary>
        private static void LoadConfig(IModuleLayoutsProvider provider, string fileName, Action<IModuleLayout> loadedAction)
        {
            var deserializedSavingObject = DeserializeFileToSavingContainer(fileName);
            SavingContainer savingContainer;
            if (deserializedSavingObject is SavingContainer)
            {
                savingContainer = deserializedSavingObject as SavingContainer;
                //если модель содержит тэг со старой прошивкой
                //ищем подходящую конфигурацию, выбираем группы
                //отображаем пользователю
                var findedConfigs = ((XmlConfigurationsProvider)provider).GetModuleLayoutInfosWithOld().Where(
                    x => string.Equals(x.Name, deserializedSavingObject.Model, StringComparison.CurrentCultureIgnoreCase) && x.Version == "0.0.0.1");
                if (!findedConfigs.Any())
                {
                    Locator.VisualController.ShowMessageBox(Resources.XmlConfigurationsStorage_NotExistOldConfig, MessageBoxButton.OK, MessageBoxIcon.Hand, null);
                }
                else
                {
                    // When several layouts share the name, the first one returned is used.
                    var foundConfig = provider.CreateModuleLayout(findedConfigs.First());
                    var allConfigParameters = foundConfig.ParametersGroup.GetAllParametersFromParameterGroup();
                    // The callback reads the selection through this variable, so it must be
                    // assigned before the dialog is shown.
                    DialogSavingGroupsViewModel samplingSavingGroupsViewModel = null;
                    var groups = new List<ISavingGroupInfo>();
                    // The dialog offers the group names stored in the file, not the layout's own
                    // groups.
                    deserializedSavingObject.GroupNames.ForEach(x => groups.Add(new XmlSavingGroupInfo(x, null)));
                    samplingSavingGroupsViewModel = new DialogSavingGroupsViewModel(groups, sample =>
                        {
                            foreach (var selectedGroup in samplingSavingGroupsViewModel.SelectedGroupInfos)
                            {
                                var savedGroup = savingContainer.SavingGroups.Find(x => x.GroupName == selectedGroup.Name);
                                if (savedGroup == null) { continue; }
                                foreach (var loadedParam in savedGroup.Parameters)
                                {
                                    // Old entries match on the full TagsPath with ==, which is
                                    // case-sensitive. The stored text is assigned as the value
                                    // directly, with no parsing by data type.
                                    var param = allConfigParameters.Find(x => x.TagsPath == loadedParam.Tag);
                                    if (param != null)
                                    {
                                        param.CurrentValue = loadedParam.Value;
                                    }
                                    else
                                    {
                                        string message = string.Format(Resources.XmlConfigurationsStorage_ParamWithTagNotExist, loadedParam.Tag);
                                        Locator.VisualController.ShowInfoMessage(new InfoMessageData(message, EInfoMessageType.Error, EDelayType.Medium));
                                    }
                                }
                            }
                            // Runs even when some tags were not found. Each missing tag has
                            // already been reported on its own.
                            loadedAction(foundConfig);
                        }, Resources.XmlConfigurationsStorage_LoadParameters + " " + foundConfig.ModuleInfo.Name, true);
                    // Shows the comment stored in the file in the dialog.
                    samplingSavingGroupsViewModel.Comment = deserializedSavingObject.Comment;
                    Locator.VisualController.ShowDialog(samplingSavingGroupsViewModel);
                }
            }
            else if(deserializedSavingObject is SavingContainerForAddress)
            {
                // Address-based files match layouts by name only, ignoring case under the current
                // culture. Every version is a candidate.
                var findedConfigs = provider.GetModuleLayoutInfos().Where(
                x => string.Equals(x.Name, deserializedSavingObject.Model, StringComparison.CurrentCultureIgnoreCase));
                if (!findedConfigs.Any())
                {
                    Locator.VisualController.ShowMessageBox(Resources.XmlConfigurationsStorage_NotFoundConfig, MessageBoxButton.OK, MessageBoxIcon.Hand, null);
                }
                else
                {
                    var foundConfig = provider.CreateModuleLayout(findedConfigs.First());
                    // When the layout lists firmware versions, it is filtered to the last one
                    // listed. The parameter list is taken after filtering, so only parameters
                    // present for that version can receive values.
                    if (foundConfig.FirmwareVersions.Any())
                    {
                        foundConfig = foundConfig.FilterByFirmwareVersion(foundConfig.FirmwareVersions.Last());
                    }
                    var allConfigParameters = foundConfig.ParametersGroup.GetAllParametersFromParameterGroup();
                    DialogSavingGroupsViewModel samplingSavingGroupsViewModel = null;
                    var groups = new List<ISavingGroupInfo>();
                    deserializedSavingObject.GroupNames.ForEach(x => groups.Add(new XmlSavingGroupInfo(x, null)));
                    samplingSavingGroupsViewModel = new DialogSavingGroupsViewModel(groups, sample =>
                    {
                        // For each selected group, in selection order, finds the saved group of
                        // the same name, drops the ones that are missing and joins their parameter
                        // lists. The query is deferred and runs when the foreach enumerates it.
                        var savedParams = samplingSavingGroupsViewModel.SelectedGroupInfos.Select(selectedGroup => 
                                ((SavingContainerForAddress)deserializedSavingObject).SavingGroups.Find(x => x.GroupName == selectedGroup.Name)).Where(savingGroup => savingGroup != null).SelectMany(savingGroup => savingGroup.Parameters);
                        foreach (var loadedParam in savedParams)
                        {
                            try
                            {
                                // Parses the hex address, so "000A" gives 10. A parse failure is
                                // caught below and reported for this entry only, and the remaining
                                // entries still load.
                                var loadedAddress = int.Parse(loadedParam.Address, System.Globalization.NumberStyles.AllowHexSpecifier);
                                var loadedValueIsLoad = false;
                                // Every layout parameter whose last tag segment equals the saved
                                // tag, ignoring case, and whose register address equals the parsed
                                // one receives the value. For example, ("Speed", "000A") sets both
                                // "A.Speed" and "B.Speed" if both sit at address 10.
                                // ImportToConfiguration stops at the first match instead.
                                foreach (var p in allConfigParameters.Select(configParam => new { configParam, split = configParam.Tag.Split(new char[] { '.' }) })
                                                                     .Select(o => new { o, lastTag = o.split[o.split.Length - 1] })
                                                                     .Where(n => string.Equals(n.lastTag, loadedParam.Tag, StringComparison.CurrentCultureIgnoreCase) &&
                                                                                 n.o.configParam.Register.Address == loadedAddress).Select(a => a.o.configParam))
                                {
                                    try
                                    {
                                        // The third argument tells the parser whether the
                                        // parameter holds an array type.
                                        p.CurrentValue = BytesStringParser.GetValueFromString(p.DataType.BaseType, loadedParam.Value, p.DataType is ArrayDataType);
                                    }
                                    catch
                                    {
                                        // A value that cannot be converted leaves the parameter
                                        // null. The rethrow carries only the parameter name, and
                                        // it ends the loop, so later matches for this entry keep
                                        // their old values.
                                        p.CurrentValue = null;
                                        throw new InvalidOperationException("Название параметра: '" + p.Name + "'.");
                                    }
                                    loadedValueIsLoad = true;
                                }
                                // An entry with no matching tag and address pair is reported as
                                // not found.
                                if (!loadedValueIsLoad)
                                {
                                    throw new InvalidOperationException("Параметр с тегом " + loadedParam.Tag + " не найден.");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Each failed entry becomes an error message, and the loop goes on
                                // with the next entry.
                                var message = "Ошибка загрузки параметра с тэгом " + loadedParam.Tag + ". " + ex.Message;
                                Locator.VisualController.ShowInfoMessage(new InfoMessageData(
                                    message, EInfoMessageType.Error, EDelayType.Medium));
                            }
                        }
                        // Receives the firmware-filtered layout whether or not some entries
                        // failed.
                        loadedAction(foundConfig);
                    }, Resources.XmlConfigurationsStorage_LoadParameters + " " + foundConfig.ModuleInfo.Name, true);
                    samplingSavingGroupsViewModel.Comment = deserializedSavingObject.Comment;
                    Locator.VisualController.ShowDialog(samplingSavingGroupsViewModel);
                }
            }
        }

        /// <summary>
        /// Загружает значения указанного файла в отдельном, соответствующем файлу экземпляре конфигурационной схемы фабриги из провайдера, 
        /// параметрв этого экземпляра.
        /// </summary>
        /// <param name="fileName">Путь к xml-файлу.</param>
        /// <param name="provider">Поставщик начальных конфигурационных схем.</param>
        /// <param name="loadedAction"></param>
        public static void LoadFromFile(string fileName, IModuleLayoutsProvider provider, Action<IModuleLayout> loadedAction)
        {
            // File.Exists is false for null or empty names, so those also get the message.
            // Deserialization errors from LoadConfig are not caught here.
            if (File.Exists(fileName))
            {
                LoadConfig(provider, fileName, loadedAction);
            }
            else
            {
                var message = Resources.XmlConfigurationsStorage_FileNotExist;
                // When the resource text is missing, no message is shown.
                if (message != null)
                    Locator.VisualController.ShowMessageBox(
                        string.Format(message, fileName),
                        MessageBoxButton.OK, MessageBoxIcon.Hand, null);
            }
        }

        /// <summary>
        /// Дает пользователю возможность выбрать файл и сохраняет его параметры в выбранную схему конфигурации.
        /// </summary>
        public static void Load(IModuleLayoutsProvider provider, Action<IModuleLayout, string> loadedAction)
        {
            // With Multiselect, each chosen file is loaded on its own through LoadConfig, with its
            // own group dialog.
            var openFileDialog = new OpenFileDialog()
                {
                    Title = Resources.XmlConfigurationsStorage_OpeningFilesSetting,
                    CheckPathExists = true,
                    RestoreDirectory = true,
                    Multiselect = true,
                };

            string initFolder = Settings.Default.LastLoadDir;
            // Directory.Exists is false for a null or empty setting, so the dialog then keeps its
            // default folder.
            if (Directory.Exists(initFolder))
            {
                var dInfo = new DirectoryInfo(initFolder);
                if (dInfo.Exists)
                {
                    openFileDialog.InitialDirectory = dInfo.FullName;
                }
            }
            openFileDialog.Filter = Resources.LoadFileSettingsFilter;
            if (openFileDialog.ShowDialog((IWin32Window)System.Windows.Application.Current.MainWindow) == DialogResult.OK)
            {
                foreach (string fileName in openFileDialog.FileNames)
                {
                    try
                    {
                        // fileName is a fresh variable on each foreach iteration in C# 5 and
                        // later. With older compilers, every callback would capture the last name.
                        // The values are loaded when the groups dialog is answered, after Load has
                        // returned, so the folder is remembered there.
                        LoadConfig(provider, fileName, c =>
                        {
                            // The folder is taken from the first selected file, because a
                            // multi-select dialog returns files from a single folder.
                            Settings.Default.LastLoadDir = new FileInfo(openFileDialog.FileNames[0]).Directory.FullName;
                            loadedAction(c, fileName);
                        });
                    }
                    catch (Exception ex)
                    {
                        // A failure while starting a file's load, such as a missing file, an
                        // unknown format or malformed XML, first calls loadedAction with two nulls
                        // and then shows the file name and error. The loop then moves on to the
                        // next file.
                        loadedAction(null, null);
                        Locator.VisualController.ShowMessageBox(
                            string.Format(Resources.XmlConfigurationsStorage_FileIsNotBeOpen, fileName, ex.Message),
                                MessageBoxButton.OK, MessageBoxIcon.Hand, null);
                    }
                }
            }
        }

        /// <summary>
        /// Загружает параметры указанного файла в выбранную схему конфигурации.
        /// </summary>
        public static void ImportToConfiguration(IModuleLayout configuration, string fileName, Action importCompleted)
        {
            // Writes values into the caller's configuration instead of a new layout. The file's
            // model must equal the module name, ignoring case. A missing file throws.
            var deserializedSavingObject = DeserializeFileToSavingContainer(fileName);
            // Null means an unknown extension, which has already been reported.
            if (deserializedSavingObject == null) { return; }

            if (!string.Equals(configuration.ModuleInfo.Name, deserializedSavingObject.Model, StringComparison.CurrentCultureIgnoreCase))
            {
                Locator.VisualController.ShowMessageBox(string.Format(Resources.XmlConfigurationsStorage_FileIsNotImport,
                                deserializedSavingObject.Model, configuration.ModuleInfo.Name),
                            MessageBoxButton.OK, MessageBoxIcon.Hand, null);
            }
            else
            {
                if (deserializedSavingObject is SavingContainer)
                {
                    var savingContainer = deserializedSavingObject as SavingContainer;
                    
                    if (configuration.ModuleInfo.Version == "0.0.0.1")
                    {
                        var allConfigParameters = configuration.ParametersGroup.GetAllParametersFromParameterGroup();
                        DialogSavingGroupsViewModel samplingSavingGroupsViewModel = null;
                        var groups = new List<ISavingGroupInfo>();
                        deserializedSavingObject.GroupNames.ForEach(x => groups.Add(new XmlSavingGroupInfo(x, null)));
                        samplingSavingGroupsViewModel = new DialogSavingGroupsViewModel(groups, sample =>
                            {
                                foreach (var selectedGroup in samplingSavingGroupsViewModel.SelectedGroupInfos)
                                {
                                    var savedGroup = savingContainer.SavingGroups.Find(x => x.GroupName == selectedGroup.Name);
                                    if (savedGroup == null) { continue; }
                                    foreach (var loadedParam in savedGroup.Parameters)
                                    {
                                        // Old files are matched on the full TagsPath, as the
                                        // old-format load path does.
                                        var param = allConfigParameters.Find(x => x.TagsPath == loadedParam.Tag);
                                        if (param != null)
                                        {
                                            param.CurrentValue = loadedParam.Value;
                                        }
                                        else
                                        {
                                            string message = "Параметр с тэгом " + loadedParam.Tag + " не найден в текущей конфигурации";
                                            Locator.VisualController.ShowInfoMessage(new InfoMessageData(message, EInfoMessageType.Error, EDelayType.Medium));
                                        }
                                    }
                                }
                                // Called after all selected groups are processed, even if some
                                // tags were missing.
                                importCompleted();
                            }, Resources.XmlConfigurationsStorage_LoadParameters + " " + configuration.ModuleInfo.Name, true);
                        samplingSavingGroupsViewModel.Comment = deserializedSavingObject.Comment;
                        Locator.VisualController.ShowDialog(samplingSavingGroupsViewModel);
                    }
                    else
                    {
                        Locator.VisualController.ShowMessageBox("Старый файл настроек " + deserializedSavingObject.Model + " нельзя импортировать в новую конфигурацию " + configuration.ModuleInfo.Name,
                            MessageBoxButton.OK, MessageBoxIcon.Hand, null);
                    }
                }
                else if (deserializedSavingObject is SavingContainerForAddress)
                {
                    // The configuration is used as given, with no firmware filtering, unlike the
                    // address-based path in LoadConfig.
                    var allConfigParameters = configuration.ParametersGroup.GetAllParametersFromParameterGroup();
                    DialogSavingGroupsViewModel samplingSavingGroupsViewModel = null;
                    var groups = new List<ISavingGroupInfo>();
                    deserializedSavingObject.GroupNames.ForEach(x => groups.Add(new XmlSavingGroupInfo(x, null)));
                    samplingSavingGroupsViewModel = new DialogSavingGroupsViewModel(groups, sample =>
                    {
                        foreach (var selectedGroup in samplingSavingGroupsViewModel.SelectedGroupInfos)
                        {
                            var savedGroup = ((SavingContainerForAddress)deserializedSavingObject).SavingGroups.Find(x => x.GroupName == selectedGroup.Name);
                            if (savedGroup == null) { continue; }
                            foreach (var loadedParam in savedGroup.Parameters)
                            {
                                try
                                {
                                    var loadedAddress = int.Parse(loadedParam.Address, System.Globalization.NumberStyles.AllowHexSpecifier);
                                    bool loadedValueIsLoad = false;
                                    // Matches a parameter on its last tag segment, ignoring case,
                                    // and its register address. The break after a successful write
                                    // means only the first matching parameter gets the value.
                                    foreach (var tagsSplit in allConfigParameters.Select(configParam => new { configParam, split = configParam.Tag.Split(new char[] { '.' }) }))
                                    {
                                        var lastTag = tagsSplit.split[tagsSplit.split.Length - 1];
                                        if (!string.Equals(lastTag, loadedParam.Tag, StringComparison.CurrentCultureIgnoreCase) || tagsSplit.configParam.Register.Address != loadedAddress) continue;

                                        var param = tagsSplit.configParam;
                                        try
                                        {
                                            // The value is parsed by BaseType, with the array flag
                                            // set for ArrayDataType parameters. On failure the
                                            // parameter is left null and the name is rethrown to
                                            // the catch below.
                                            param.CurrentValue = BytesStringParser.GetValueFromString(param.DataType.BaseType, loadedParam.Value, param.DataType is ArrayDataType);
                                        }
                                        catch
                                        {
                                            param.CurrentValue = null;
                                            throw new InvalidOperationException("Название параметра: '" + param.Name + "'.");
                                        }
                                        loadedValueIsLoad = true;
                                        break;
                                    }
                                    if (!loadedValueIsLoad)
                                    {
                                        string message = Resources.XmlConfigurationsStorage_ValueIsNotLoad;
                                        // When the resource text is missing, the exception message
                                        // is empty.
                                        throw new InvalidOperationException(message != null ? string.Format(message, loadedParam.Tag) : "");
                                    }
                                }
                                catch(Exception ex)
                                {
                                    // Failures are shown as long-lasting warnings that include the
                                    // exception text. They are also logged through NLog with the
                                    // tag and address but without that text. The loop then
                                    // continues with the next entry.
                                    var message = "Ошибка загрузки параметра с тэгом " + loadedParam.Tag + ". " + ex.Message;
                                    Locator.VisualController.ShowInfoMessage(new InfoMessageData(
                                        message, EInfoMessageType.Warning, EDelayType.Long));
                                    LogManager.GetLogger(typeof(XmlConfigurationsStorage).FullName)
                                        .Error("Ошибка загрузки параметра с тэгом " + loadedParam.Tag + " адрес " + loadedParam.Address + ".");
                                }
                            }
                        }
                        // Called once all selected groups are handled, whatever the per-entry
                        // failures.
                        importCompleted();
                    }, Resources.XmlConfigurationsStorage_LoadParameters + " " + configuration.ModuleInfo.Name, true);
                    // Shows the comment stored in the file in the import dialog.
                    samplingSavingGroupsViewModel.Comment = deserializedSavingObject.Comment;
                    Locator.VisualController.ShowDialog(samplingSavingGroupsViewModel);
                }
            }
        }

        #endregion
    }
}
