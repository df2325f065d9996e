/*
 * Backs a dialog where the user ticks saving groups. Each ISavingGroupInfo passed in is wrapped in
 * a GroupItemViewModel, and the check-all and uncheck-all commands set IsChecked on every item. Ok
 * is enabled only while at least one item is checked; it copies the checked groups into
 * SelectedGroupInfos, raises Closed and then passes this view model to groupSelected. Cancel only
 * raises Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces;

namespace ModuleConfigurator.ViewModel
{
    public class DialogSavingGroupsViewModel : ViewModelBase, IDialogView
    {
        public DialogSavingGroupsViewModel(IEnumerable<ISavingGroupInfo> savingGroupsInfos, Action<DialogSavingGroupsViewModel> groupSelected, string caption, bool commentIsReadOnly = false)
        {
            // Both arguments are checked here, so a missing list or callback fails at construction
            // rather than when Ok runs.
            if (savingGroupsInfos == null) throw new ArgumentNullException("savingGroupsInfos");
            if (groupSelected == null) throw new ArgumentNullException("groupSelected");
            Caption = caption;
            CommentIsReadOnly = commentIsReadOnly;
            GroupsViewModels = new List<GroupItemViewModel>();
            SelectedGroupInfos = new List<ISavingGroupInfo>();
            foreach (ISavingGroupInfo group in savingGroupsInfos) GroupsViewModels.Add(new GroupItemViewModel(group));
            OkCommand = new RelayCommand(() =>
            {
                // Cleared first so that a second Ok replaces the earlier selection instead of
                // appending to it.
                SelectedGroupInfos.Clear();
                SelectedGroupInfos.AddRange(GroupsViewModels.FindAll(x => x.IsChecked).Select(x => x.SavingGroupInfo).ToList());
                // Closed is raised before groupSelected, so the callback runs after the dialog has
                // been told to close and reads the SelectedGroupInfos filled just above.
                Closed();
                groupSelected(this);
            }, () => GroupsViewModels.FindAll(x => x.IsChecked).Count > 0);
            CancelCommand = new RelayCommand(() => Closed());
            CheckAllCommand = new RelayCommand(() => GroupsViewModels.ForEach(x => x.IsChecked = true));
            UnCheckAllCommand = new RelayCommand(() => GroupsViewModels.ForEach(x => x.IsChecked = false));
        }

        public string Caption { get; private set; }
        public string Comment { get; set; }
        public bool CommentIsReadOnly { get; private set; }
        public List<ISavingGroupInfo> SelectedGroupInfos { get; private set; }
        public List<GroupItemViewModel> GroupsViewModels { get; private set; }
        public ICommand OkCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand CheckAllCommand { get; set; }
        public ICommand UnCheckAllCommand { get; set; }
        public event Action Closed;
    }
}
