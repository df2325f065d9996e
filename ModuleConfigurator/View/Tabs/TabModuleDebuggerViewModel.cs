/*
 * Tab view model that wraps a ModuleDebuggerViewModel as its content and keeps the check state in
 * _isChecked. CheckWithNotification reports this tab through CheckedChanged.
 * MultiCheckWithNotification reports null so that no single tab is picked. The IsChecked setter
 * asks TabsPanelViewModel how many tabs are checked before clearing. Disposing disconnects an
 * active communicator.
 */
using System;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Properties;
using ModuleConfigurator.ViewModel;

namespace ModuleConfigurator.View.Tabs
{
    public class TabModuleDebuggerViewModel : ViewModelBase, ITab
    {
        private readonly TabsPanelViewModel tabsPanelViewModel;

        private bool _isChecked;
        private bool _isAccented;

        public TabModuleDebuggerViewModel(Action close, TabsPanelViewModel _tabsPanelViewModel)
        {
            tabsPanelViewModel = _tabsPanelViewModel;

            // The same close action ends both the debugger view model and CloseCommand; the two
            // other arguments are passed as null.
            Model = new ModuleDebuggerViewModel(close,null,null);
            CloseCommand =new RelayCommand(close);
        }

        public ModuleDebuggerViewModel Model { get; set; }
        public ICommand CloseCommand { get; set; }

        public event Action<ITab> CheckedChanged;

        public void CheckWithNotification()
        {
            _isChecked = true;
            CheckedChanged?.Invoke(this);
            RaisePropertyChanged(nameof(IsChecked));
        }
        public void MultiCheckWithNotification(bool value)
        {
            _isChecked = value;
            CheckedChanged?.Invoke(null);
            RaisePropertyChanged(nameof(IsChecked));
        }

        public bool IsChecked
        {
            get => _isChecked;
            // For example, when GetCheckedTabs returns 1, setting false returns with no change or
            // notification, so the last checked tab stays checked; setting true is applied
            // whatever the count.
            set
            {
                //переключение возможно если вкладок больше одной или данная уже отключена
                if (!value && (tabsPanelViewModel.GetCheckedTabs() == 1)) return;

                _isChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        public bool IsAccented
        {
            get => _isAccented;
            set
            {
                _isAccented = value;
                RaisePropertyChanged(nameof(IsAccented));
            }
        } 


        public object Content => Model;

       
        public void Dispose()
        {
            // The disconnect runs only when a communicator is selected and reports IsConnected;
            // otherwise disposing does nothing.
            if (Model.SelectedCommunicator != null && Model.SelectedCommunicator.Communicator.IsConnected)
                Model.DisconnectCommand.Execute(null);
        }
    }
}
