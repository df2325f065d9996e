/*
 * Wraps one module layout as a checkable, closable tab in the tabs panel. The constructor builds
 * the ModuleLayoutViewModel and gives it CloseConfiguration, the same method the close command
 * runs, so a close request from the layout or from the tab goes through one path. Closing first
 * asks the layout whether it has unsaved changes, offers to save them to the existing file or
 * through SaveAs, and only then calls the close callback supplied by the owner. The checked state
 * is tied to the panel, whose count of checked tabs the setter consults.
 */
namespace ModuleConfigurator.View.Tabs
{
    using System;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Input;

    using ModuleConfigurator.Common.MVVM;
    using ModuleConfigurator.Interfaces.Configurations;
    using ModuleConfigurator.Properties;
    
    using Storage;
    
    using ViewModel;

    using View;

    using MessageBox = System.Windows.Forms.MessageBox;

    public class TabModuleConfigurationViewModel : ViewModelBase, ITab
    {
        #region Fields.

        /// <summary>
        /// Callback from the owner that removes this tab. It is invoked after the save question is
        /// answered, or at once when nothing needs saving.
        /// </summary>
        private readonly Action<TabModuleConfigurationViewModel> close;

        /// <summary>
        /// Used only to count checked tabs before this tab may be unchecked.
        /// </summary>
        private readonly TabsPanelViewModel tabsPanelViewModel;
        
        private bool isChecked;

        private bool isAccented;
        
        #endregion

        #region ctor.

        public TabModuleConfigurationViewModel(Action<TabModuleConfigurationViewModel> close, IModuleLayout moduleConfiguration, TabsPanelViewModel tabsPanelViewModel, string fileName = null)
        {
            // The layout gets CloseConfiguration so a close it requests shows the same save prompt
            // as the close command.
            Model = new ModuleLayoutViewModel(CloseConfiguration, moduleConfiguration, fileName);
            this.close = close;
            this.tabsPanelViewModel = tabsPanelViewModel;
            CloseCommand = new RelayCommand(CloseConfiguration);
        }

        #endregion

        #region Properties.

        public ModuleLayoutViewModel Model { get; }
        
        public ICommand CloseCommand { get; set; }

        #endregion

        #region ITab.

        public event Action<ITab> CheckedChanged;

        public object Content => Model;

        /// <summary>
        /// Passing this in CheckedChanged tells listeners that this tab became the selected one.
        /// The field is set directly, so the last-tab guard in the setter is not applied.
        /// </summary>
        public void CheckWithNotification()
        {
            isChecked = true;
            CheckedChanged?.Invoke(this);
            RaisePropertyChanged(nameof(IsChecked));
        }

        /// <summary>
        /// Passing null in CheckedChanged signals a change in a multi-selection rather than one
        /// selected tab. Like CheckWithNotification, it bypasses the setter's guard, so it can
        /// uncheck even the last checked tab.
        /// </summary>
        public void MultiCheckWithNotification(bool value)
        {
            isChecked = value;
            CheckedChanged?.Invoke(null);
            RaisePropertyChanged(nameof(IsChecked));
        }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                // Не снимаем выбор, если в панели осталась последняя закладка.
                if (!value && tabsPanelViewModel.GetCheckedTabs() == 1)
                {
                    return;
                }

                // With two checked tabs, unchecking one gets here. With one, the setter has
                // already returned without raising PropertyChanged.
                isChecked = value;
                RaisePropertyChanged();
            }
        }

        public bool IsAccented
        {
            get => isAccented;
            set
            {
                isAccented = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Only the layout model is disposed, since it is the only disposable-looking member the
        /// tab holds.
        /// </summary>
        public void Dispose() => Model.Dispose();

        #endregion

        #region Functions.

        private void CloseConfiguration()
        {
            // A changed layout with an existing file takes precedence. Otherwise a layout that
            // needs a new file gets the generic prompt, and an empty message means nothing needs
            // saving.
            var requiredSaveToFile = Model.IsRequiredSaveConfigurationToExistFile();

            var message = requiredSaveToFile
                              ? string.Format(Resources.TabModuleConfigurationViewModel_SaveChangesInFile,
                                              Model.FileName)
                              : (Model.IsRequiredSaveConfigurationToNewFile()
                                     ? Resources.TabModuleConfigurationViewModel_SaveSettingsInFile
                                     : string.Empty);
            
            if (string.IsNullOrWhiteSpace(message))
            {                
		        close(this);
                return;
            }

            // Yes saves and closes inside the save callback, so closing waits for the save to
            // report back. No closes without saving. Cancel leaves the tab open.
            Locator.VisualController.ShowMessageBox(message, MessageBoxButton.YesNoCancel, MessageBoxIcon.Question,
                                                    d =>
                                                        {
                                                            if (d == DialogResult.Yes)
                                                            {
                                                                if (requiredSaveToFile)
                                                                {
                                                                    // Overwrites the current file, then records the
                                                                    // saved file name before closing.
                                                                    XmlConfigurationsStorage.SaveToFile(
                                                                        Model.FileName, Model.ModuleConfiguration,
                                                                        info =>
                                                                            {
                                                                                Model.UpdateLastSavedParameters(
                                                                                    info.FileName);
                                                                                close(this);
                                                                            });
                                                                    return;
                                                                }

                                                                // No file exists yet, so SaveAs is called without a
                                                                // name and the resulting file name arrives in the
                                                                // callback info.
                                                                XmlConfigurationsStorage.SaveAs(
                                                                    Model.ModuleConfiguration, info =>
                                                                                                   {
                                                                                                       Model
                                                                                                           .UpdateLastSavedParameters
                                                                                                           (info.
                                                                                                                FileName);
                                                                                                       close(this);
                                                                                                   });
                                                                return;
                                                            }

                                                            if (d == DialogResult.No)
                                                            {
                                                                close(this);
                                                            }
                                                        });
        }
        #endregion
    }
}
