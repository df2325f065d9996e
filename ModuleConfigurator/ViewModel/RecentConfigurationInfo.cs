/*
 * One entry in a list of recently opened configurations: the file, module name and timestamp shown
 * in a tooltip, plus a delete command that hands the entry to the callback it was built with.
 */
using System;
using System.IO;
using ModuleConfigurator.Common.MVVM;

namespace ModuleConfigurator.ViewModel
{
    public class RecentConfigurationInfo : ViewModelBase
    {
        public RecentConfigurationInfo(Action<RecentConfigurationInfo> delete)
        {
            // The callback receives this entry, so the owner can remove it from its list.
            DeleteCommand = new RelayCommand(() => delete(this));
        }

        public System.Windows.Input.ICommand DeleteCommand { get; }

        public string FileName { get; set; }

        public string ModuleName { get; set; }

        public DateTime DateTime { get; set; }

        public string ToolTip => DateTime.ToShortDateString() + " " + DateTime.ToShortTimeString() + @"   " + FileName + @"   " + ModuleName;

        /// <summary>
        /// Only the file name part of the path, without directories.
        /// </summary>
        public string FullInfo => (new FileInfo(FileName)).Name;
    }
}
