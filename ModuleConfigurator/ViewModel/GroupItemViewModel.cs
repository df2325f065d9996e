using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces;

namespace ModuleConfigurator.ViewModel
{
    /// <summary>
    /// A saving group with a check mark that decides whether it is selected; groups start selected.
    /// </summary>
    public class GroupItemViewModel : ViewModelBase
    {
        private bool isChecked;

        public GroupItemViewModel(ISavingGroupInfo savingGroupInfo)
        {
            SavingGroupInfo = savingGroupInfo;
            isChecked = true;
        }

        public ISavingGroupInfo SavingGroupInfo { get; }

        public string Name => SavingGroupInfo.Name;

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }
    }
}
