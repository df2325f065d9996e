/*
 * Serves as the view model for one layout provider and drives two background flows. The
 * OpenConfiguration command passes an action to the Locator. That action shows a loading dialog,
 * creates the layout on a task, passes the layout to the openConfiguration callback, and reports
 * any failure in a message box. UpdateConfigInfos queries the provider, reports and drops error
 * entries, and sorts and groups the rest by equipment. It then publishes the groups and raises
 * change notification through the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Properties;
using ModuleConfigurator.Styles;
using ModuleConfigurator.Styles.Dialogs;
using ModuleConfigurator.Styles.Pages.LayoutXmlPage;
using ModuleConfigurator.Styles.Animations;
using ProviderResources = ModuleConfigurator.XmlModuleConfigurationsProvider.Properties.Resources;

namespace ModuleConfigurator.ViewModel
{
    public class ModuleLayoutProviderViewModel : ViewModelBase
    {
        /// <summary>
        /// This callback is handed to every item view model built in UpdateConfigInfos.
        /// </summary>
        private readonly Action<bool, IModuleLayoutInfo> selectedConfigurationChanged;

        public ModuleLayoutProviderViewModel(IModuleLayoutsProvider provider, object providerSettingsEditor,
            Action<IModuleLayout> openConfiguration, Action<bool, IModuleLayoutInfo> selectedConfigurationChanged)
        {
            // A null provider fails at construction. The other arguments are stored without
            // checks.
            Provider = provider ?? throw new ArgumentNullException("provider");
            this.selectedConfigurationChanged = selectedConfigurationChanged;
            // The command parameter must be a ModuleConfigurationInfoViewModel. The inner action
            // goes to the Locator, which decides whether and when it runs.
            OpenConfiguration = new RelayCommand<ModuleConfigurationInfoViewModel>(
                (configInfo) => Locator.OpenConfigurationWithConfirmIfRequired(configInfo.ModuleConfigurationInfo, () =>
                    {
                        // The dialog is shown before the task starts. The returned action is what
                        // closes it.
                        var closeShowLoadingDialog = Locator.VisualController.ShowLoadingDialog();
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                // The inner catch turns creation or open failures into an error
                                // box. The outer finally closes the loading dialog even if showing
                                // that box throws.
                                try
                                {
                                    // Both layout creation and the openConfiguration callback run
                                    // on the background task, not the UI thread.
                                    openConfiguration(provider.CreateModuleLayout(configInfo.ModuleConfigurationInfo));
                                }
                                catch(Exception e)
                                {
                                    Locator.VisualController.ShowMessageBox(e.Message, MessageBoxButton.OK, System.Windows.Forms.MessageBoxIcon.Error, r=>{});
                                }
                            }
                            finally
                            {
                                closeShowLoadingDialog();
                            }
                        });
                    }));
            SettingsEditor = providerSettingsEditor;
        }

        public String Name => Provider.Name;

        public IModuleLayoutsProvider Provider { get; }
        public List<EquipmentGroup> EquipmentGroups { get; private set; }
        public ICommand OpenConfiguration { get; set; }
        public object SettingsEditor { get; }

        /// <summary>
        /// Runs on a background task; EquipmentGroups is rebuilt from scratch, replaced only once
        /// the new list is complete, and the view is notified then.
        /// </summary>
        public void UpdateConfigInfos() => Task.Factory.StartNew(() =>
        {
                // The list is built locally, so EquipmentGroups is never observed half-filled.
                var equipmentGroups = new List<EquipmentGroup>();

                var configInfos = Provider.GetModuleLayoutInfos()
                        .Select(info => new ModuleConfigurationInfoViewModel(info, selectedConfigurationChanged))
                        .ToList();
                // Error descriptions are concatenated with no separator. If none exist, the text
                // stays empty and no message is shown.
                String errorText = "";
                foreach (var modulesWithErrors in configInfos.Where(x => x.Name == nameof(UIConstants.ExistWithError)))
                    errorText += modulesWithErrors.Description;
                if (!String.IsNullOrEmpty(errorText))
                {
                    Locator.VisualController.ShowMessageBox(errorText, MessageBoxButton.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    // Only the leading run of error entries is removed. Removal stops at the first
                    // entry whose name differs.
                    while (configInfos.Count > 0 && configInfos[0].Name == nameof(UIConstants.ExistWithError))
                    {
                        configInfos.RemoveAt(0);
                    }
                }
                // Ordinal comparison orders by code point, so "B" sorts before "a".
                configInfos.Sort((x1, x2) => String.Compare(x1.Name, x2.Name, StringComparison.Ordinal));

                // GroupBy keeps the source order inside each group, so each group's list stays
                // name-sorted.
                var groups = configInfos.GroupBy(x => x.ModuleConfigurationInfo.EquipmentName);
                foreach (var group in groups)
                {
                    equipmentGroups.Add(new EquipmentGroup { GroupName = group.Key, ConfigurationInfos = group.ToList() });
                }
                equipmentGroups.Sort((x1,x2) => String.Compare(x1.GroupName, x2.GroupName, StringComparison.Ordinal));
                // If no such group exists, FirstOrDefault gives null and IndexOf returns -1, so
                // the move is skipped.
                var noCategoryGroupIndex = equipmentGroups.IndexOf(equipmentGroups.FirstOrDefault(b => b.GroupName == ProviderResources.
                    NoCategory ));
                if (noCategoryGroupIndex >= 0)
                {
                    // Moves the no-category group to the end after the alphabetical sort; for
                    // example, [A, NoCategory, Z] becomes [A, Z, NoCategory].
                    var noCategoryGroup = equipmentGroups[noCategoryGroupIndex];
                    equipmentGroups.RemoveAt(noCategoryGroupIndex);
                    equipmentGroups.Add(noCategoryGroup);
                }
                // The "All" group is placed first and shares the same sorted list instance, so it
                // holds every remaining entry.
                equipmentGroups.Insert(0, new EquipmentGroup
                {
                    GroupName = Resources.All,
                    ConfigurationInfos = configInfos
                });
                // The property is assigned on the background thread. Notification is then queued
                // on the UI dispatcher at idle priority.
                EquipmentGroups = equipmentGroups;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                    new Action(() => RaisePropertyChanged(nameof(EquipmentGroups))));

            });
    }
}
