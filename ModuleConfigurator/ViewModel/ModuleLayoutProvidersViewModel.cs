/*
 * Wraps each configuration provider widget returned by InstanceFromDllCreator for the executing
 * assembly's folder in a ModuleLayoutProviderViewModel, and merges the widget's resources into the
 * application. Each provider view model rebuilds its equipment groups on a worker thread whenever
 * its settings raise SettingsChanged. An item's selection change travels through callbacks up to
 * the outer SelectedConfigurationChanged event. Opening an item creates its module layout on a
 * worker thread behind a loading dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.Plugins;
using Resources = ModuleConfigurator.Properties.Resources;

namespace ModuleConfigurator.ViewModel
{
  public class ModuleConfigurationInfoViewModel
  {
    private readonly Action<bool, IModuleLayoutInfo> isSelectedChanged;
    private bool isSelected;

    public ModuleConfigurationInfoViewModel(IModuleLayoutInfo info, Action<bool, IModuleLayoutInfo> _isSelectedChanged)
    {
      if (info == null) throw new ArgumentNullException("info");
      ModuleConfigurationInfo = info;
      isSelectedChanged = _isSelectedChanged;
    }

    public IModuleLayoutInfo ModuleConfigurationInfo { get; private set; }

    public string Name => ModuleConfigurationInfo.Name;

    public string EquipmentName => ModuleConfigurationInfo.EquipmentName;

    public string Description => ModuleConfigurationInfo.Description;

    /// <summary>
    /// A new blue brush is created on each read, and it is the same colour for every item.
    /// </summary>
    public Brush Icon => new SolidColorBrush(Colors.Blue);

    public bool IsSelected
    {
      get { return isSelected; }
      set
      {
        isSelected = value;
        // The callback runs on every assignment, even when the value does not change. No
        // PropertyChanged is raised, as this class does not derive from ViewModelBase.
        isSelectedChanged(isSelected, ModuleConfigurationInfo);
      }
    }
  }

  public class ModuleLayoutProviderViewModel : ViewModelBase
  {
    private readonly Action<bool, IModuleLayoutInfo> selectedConfigurationChanged;

    public ModuleLayoutProviderViewModel(IModuleLayoutsProvider provider, object providerSettingsEditor, Action<IModuleLayout> openConfiguration, Action<bool, IModuleLayoutInfo> selectedConfigurationChanged
    )
    {
      Provider = provider ?? throw new ArgumentNullException("provider");
      this.selectedConfigurationChanged = selectedConfigurationChanged;
      // The command passes the item's info and a loading action to
      // Locator.OpenConfigurationWithConfirmIfRequired. That action shows a loading dialog and
      // creates the layout on a worker thread.
      OpenConfiguration = new RelayCommand<ModuleConfigurationInfoViewModel>(
        configInfo => Locator.OpenConfigurationWithConfirmIfRequired(configInfo.ModuleConfigurationInfo,
       () =>
       {
                var closeShowLoadingDialog = Locator.VisualController.ShowLoadingDialog();
                Task.Factory.StartNew(
           () =>
           {
             try
             {
               // Both CreateModuleLayout and the openConfiguration callback run on the worker
               // thread, so the callback must marshal any UI work itself. An exception from either
               // is shown as an error message box.
               openConfiguration(provider.CreateModuleLayout(configInfo.ModuleConfigurationInfo));
             }
                                    catch (Exception e)
                                    {
                                        Locator.VisualController.ShowMessageBox(e.Message, MessageBoxButton.OK,
                                            System.Windows.Forms.MessageBoxIcon.Error, result => { });
                                    }
                                    finally
             {
                // Closes the loading dialog whether creation succeeded or failed.
                closeShowLoadingDialog();
             }
           });
            }));

      SettingsEditor = providerSettingsEditor;
    }

    public string Name => Provider.Name;

    public IModuleLayoutsProvider Provider { get; private set; }

    public List<EquipmentGroup> EquipmentGroups { get; private set; }

    public ICommand OpenConfiguration { get; set; }

    public object SettingsEditor { get; private set; }

    /// <summary>
    /// Runs on a worker thread. EquipmentGroups is null until the first call and is replaced by a
    /// new list only once that list is complete; then the UI is told.
    /// </summary>
    public void UpdateConfigInfos()
    {
      Task.Factory.StartNew(
        () =>
        {
          var equipmentGroups = new List<EquipmentGroup>();
          // Items are sorted by name using an ordinal comparison. GroupBy keeps source order, so
          // the items inside each equipment group stay sorted too.
          var moduleConfigurationInfoViewModels = Provider.GetModuleLayoutInfos().Select(info => new ModuleConfigurationInfoViewModel(info, selectedConfigurationChanged)).ToList();
          moduleConfigurationInfoViewModels.Sort((x1, x2) => string.Compare(x1.Name, x2.Name, StringComparison.Ordinal));
          foreach (IGrouping<string, ModuleConfigurationInfoViewModel> grouping in moduleConfigurationInfoViewModels.GroupBy(x => x.ModuleConfigurationInfo.EquipmentName))
          {
            equipmentGroups.Add(new EquipmentGroup { GroupName = grouping.Key, ConfigurationInfos = grouping.ToList() });
          }
          equipmentGroups.Sort((x1, x2) => string.Compare(x1.GroupName, x2.GroupName, StringComparison.Ordinal));
          // When no group has the no-category name, FirstOrDefault gives null, IndexOf returns -1
          // and nothing moves. Otherwise that group goes last, so equipment names Pump, Fan and
          // no-category end up as Fan, Pump, then no-category.
          var index = equipmentGroups.IndexOf(equipmentGroups.FirstOrDefault(b => b.GroupName == XmlModuleConfigurationsProvider.Properties.Resources.NoCategory));
          if (index >= 0)
          {
            var noCategoryGroup = equipmentGroups[index];
            equipmentGroups.RemoveAt(index);
            equipmentGroups.Add(noCategoryGroup);
          }
          // The All group goes first and holds every item. The same item instances also sit in
          // their equipment group, so each item appears twice.
          equipmentGroups.Insert(0, new EquipmentGroup() { GroupName = Resources.All, ConfigurationInfos = moduleConfigurationInfoViewModels });
          EquipmentGroups = equipmentGroups;
          // The notification is posted to the UI dispatcher at ApplicationIdle priority because
          // this code runs on a worker thread.
          Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => { RaisePropertyChanged("EquipmentGroups"); }));
        });
    }
  }

  public class ModuleLayoutsProvidersViewModel : ViewModelBase
  {
    public static string AssemblyDirectory
    {
      get
      {
        // The path comes from the executing assembly's CodeBase URI. It is unescaped, so %20
        // becomes a space, and then the file name is dropped.
        var codeBase = Assembly.GetExecutingAssembly().CodeBase;
        var uri = new UriBuilder(codeBase);
        var path = Uri.UnescapeDataString(uri.Path);
        return Path.GetDirectoryName(path);
      }
    }

    public ModuleLayoutsProvidersViewModel(Action closeAction, Action<IModuleLayout> openConfiguration)
    {
      if (closeAction == null) throw new ArgumentNullException("closeAction");
      CloseCommand = new RelayCommand(closeAction);
      Providers = new List<ModuleLayoutProviderViewModel>();
      foreach (var configurationProviderSettingsWidget in InstanceFromDllCreator<IConfigurationProviderSettingsWidget>.GetInstancesFromFile(AssemblyDirectory))
      {
        Application.Current.Resources.MergedDictionaries.Add(configurationProviderSettingsWidget.ResourceDictionary);
        // The lambda reads SelectedConfigurationChanged when it runs, so handlers added after
        // construction still get selection changes. With no handler, the change is dropped.
        var providerViewModel = new ModuleLayoutProviderViewModel(configurationProviderSettingsWidget.ConfigurationProvider, configurationProviderSettingsWidget.ConfigurationProviderSettingsViewModel, openConfiguration, (b, c) => { if (SelectedConfigurationChanged != null) SelectedConfigurationChanged(b, c); });
        // UpdateConfigInfos is not called here, so a provider's EquipmentGroups stays null until
        // its settings raise SettingsChanged or something else calls it.
        configurationProviderSettingsWidget.ConfigurationProviderSettingsViewModel.SettingsChanged += providerViewModel.UpdateConfigInfos;
        configurationProviderSettingsWidget.SetVisualController(Locator.VisualController);
        Providers.Add(providerViewModel);
      }
      // The first provider is selected by default. With no providers, both selections stay null.
      if (Providers.Count > 0)
      {
        SelectedProvider = Providers[0].Provider;
        SelectedProviderViewModel = Providers[0];
      }
    }



    public List<ModuleLayoutProviderViewModel> Providers { get; private set; }

    public ModuleLayoutProviderViewModel SelectedProviderViewModel { get; set; }

    public IModuleLayoutsProvider SelectedProvider { get; set; }

    public event Action<bool, IModuleLayoutInfo> SelectedConfigurationChanged;

    public ICommand CloseCommand { get; private set; }
  }
}
