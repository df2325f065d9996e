using System;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.ViewModel
{
    /// <summary>
    /// A button for one module command; pressing it hands the command to execute. EnableUpdate
    /// turns the button on or off as the module's alarm logic is unlocked or locked.
    /// </summary>
    public class ModuleCommandViewModel
    {
        private bool isEnabled = true;

        public ModuleCommandViewModel(IModuleCommand moduleCommand, Action<IModuleCommand> execute)
        {
            ModuleCommand = moduleCommand;
            ExecuteCommand = new RelayCommand(() => execute(moduleCommand), () => isEnabled);
        }

        public IModuleCommand ModuleCommand { get; }

        public string Name => ModuleCommand.Name;

        public ICommand ExecuteCommand { get; }

        public void EnableUpdate(bool enable)
        {
            isEnabled = enable;
        }
    }
}
