using System;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Properties;
using ModuleConfigurator.Storage;
using ModuleConfigurator.ViewModel;

namespace ModuleConfigurator.View.Tabs
{
    public class TabModuleConfigurationViewModel : ViewModelBase, ITab
    {
        private readonly Action<TabModuleConfigurationViewModel> close;

        private readonly TabsPanelViewModel tabsPanelViewModel;
        private bool isChecked;
        private bool isAccented;

        public TabModuleConfigurationViewModel(Action<TabModuleConfigurationViewModel> _close, IModuleLayout moduleConfiguration, TabsPanelViewModel _tabsPanelViewModel, string fileName = null)
        {
            // The model gets CloseConfiguration, not the raw close action, so closing from the
            // model also asks about saving.
            Model = new ModuleLayoutViewModel(CloseConfiguration, moduleConfiguration, fileName);

            close = _close;
            tabsPanelViewModel = _tabsPanelViewModel;

            CloseCommand = new RelayCommand(CloseConfiguration);
        }

        public ModuleLayoutViewModel Model { get; }
        public ICommand CloseCommand { get; set; }

        public event Action<ITab> CheckedChanged;

        public object Content => Model;

        /// <summary>
        /// Passes itself to CheckedChanged, so listeners can make this the single selected tab.
        /// </summary>
        public void CheckWithNotification()
        {
            isChecked = true;
            CheckedChanged?.Invoke(this);
            RaisePropertyChanged(nameof(IsChecked));
        }

        public void MultiCheckWithNotification(bool value)
        {
            isChecked = value;
            // события о проверке вкладки быть не должно, иначе она будет выбрана
            CheckedChanged?.Invoke(null);
            RaisePropertyChanged(nameof(IsChecked));
        }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                //переключение возможно если вкладок больше одной или данная уже отключена
                if (!value && (tabsPanelViewModel.GetCheckedTabs() == 1)) return;

                isChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        public bool IsAccented
        {
            get => isAccented;
            set
            {
                isAccented = value;
                RaisePropertyChanged(nameof(IsAccented));
            }
        } 

        public void Dispose()
        {
            Model.Dispose();   
        }

        /// <summary>
        /// Asks about saving before closing: an existing file is offered first, a new file only
        /// when there is none to save into, and with nothing to save the tab closes at once.
        /// </summary>
        private void CloseConfiguration()
        {
            var stringMessage = "";
            bool requiredSaveToFile = Model.IsRequiredSaveConfigurationToExistFile();
            if(requiredSaveToFile)
                stringMessage = String.Format(Resources.TabModuleConfigurationViewModel_SaveChangesInFile, Model.FileName);
            else
            {
                bool requiredSaveToNewFile = Model.IsRequiredSaveConfigurationToNewFile();
                if(requiredSaveToNewFile)
                    stringMessage = Resources.TabModuleConfigurationViewModel_SaveSettingsInFile;
                else
                {
                    // Сохранять конфигурацию НЕ требуется, вкладку сразу можно закрывать
                    close(this);
                    return;
                }
            }

            // вывод сообщения с вопросом
            Locator.VisualController.ShowMessageBox(stringMessage,
                OptionButton: System.Windows.MessageBoxButton.YesNoCancel, Icon: System.Windows.Forms.MessageBoxIcon.Question,
                _result =>
                {
                    switch (_result)
                    {
                        case System.Windows.Forms.DialogResult.Yes:
                            // close runs only inside the save callbacks, so the tab stays open if
                            // no save completes.
                            if (requiredSaveToFile)
                                XmlConfigurationsStorage.SaveToFile(Model.FileName, Model.ModuleConfiguration, (info) =>
                                {
                                    // обновление последнего сохраненного содержимого и имени файла, чтобы конфигурация сохранилась в том же файле СОХРАНИТЬ_КАК, и вызов диалога не требовался
                                    Model.UpdateLastSavedParameters(info.FileName);

                                    // сохранили в файле, что бы что то конкретно не закрывать, вызываем всю остальную инфраструктуру
                                    close(this);
                                });
                            else
                                XmlConfigurationsStorage.SaveAs(Model.ModuleConfiguration, (info) =>
                                {
                                    // обновление последнего сохраненного содержимого и файла, чтобы конфигурация сохранилась в том же файле СОХРАНИТЬ_КАК, и вызов диалога не требовался
                                    Model.UpdateLastSavedParameters(info.FileName);

                                    // сохранили в файле, что бы что то конкретно не закрывать, вызываем всю остальную инфраструктуру
                                    close(this);
                                });

                            break;
                        // игнорируем сохранение
                        case System.Windows.Forms.DialogResult.No:
                            close(this);
                            break;
                    }
                });
        }
    }
}
