/*
 * Keeps the list of recently opened configurations in one application setting, as '|'-separated
 * entries of the form file#date#module. Adding an entry puts it at the head and drops older
 * entries for the same file. Reload trims the history to four readable entries and removes entries
 * whose file is missing. It keeps only the newest entry per file, sorts newest first, and refills
 * the shown collection on the dispatcher. The three commands simply forward to the callbacks
 * passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using NLog;
using ModuleConfigurator.Properties;

namespace ModuleConfigurator.ViewModel
{
    public class RecentConfigurationsViewModel : ViewModelBase
    {
        public RecentConfigurationsViewModel(Action selectFromFile, Action<string> openConfigurationFromFile, Action close)
        {
            RecentConfigurationInfos = new ObservableCollection<RecentConfigurationInfo>();
            Reload();
            OpenConfiguration = new RelayCommand(selectFromFile);
            OpenConfigurationFomFileCommand = new RelayCommand<string>(openConfigurationFromFile);
            CloseCommand = new RelayCommand(close);
        }

        public ICommand OpenConfigurationFomFileCommand { get; private set; }
        public ICommand OpenConfiguration { get; private set; }
        public ICommand CloseCommand { get; private set; }
        public ObservableCollection<RecentConfigurationInfo> RecentConfigurationInfos { get; private set; }
        public Visibility VisibilityEmptyList { get; private set; }

        /// <summary>
        /// Each read splits the setting into a new list, so edits count only once written back
        /// through the setter. The setter changes the setting in memory only; Settings.Default.Save
        /// is what persists it.
        /// </summary>
        private static List<string> RecentConfigHistory
        {
            get { return Settings.Default.RecentConfigHistory.Split('|').ToList(); }
            set { Settings.Default.RecentConfigHistory = string.Join("|", value); }
        }

        public void AddItemLogFileInHistory(RecentConfigurationInfo configurationInfo)
        {
            try
            {
                if (configurationInfo != null && !string.IsNullOrWhiteSpace(configurationInfo.FileName))
                {
                    string newRecentConfigPath = ConcatString(configurationInfo);
                    List<string> history = RecentConfigHistory;
                    if (history != null && history.Count > 0)
                    {
                        // If the head cannot be read, the whole history is replaced by the new
                        // entry. Otherwise every older entry for the same file is removed and the
                        // new one goes to the head, so each file is listed once.
                        RecentConfigurationInfo lastItem = ParseItem(history[0]);
                        if (lastItem == null)
                            RecentConfigHistory = new List<string> { newRecentConfigPath };
                        else
                        {
                            history.RemoveAll(x => ParseItem(x)?.FileName == configurationInfo.FileName);
                            history.Insert(0, newRecentConfigPath);
                            RecentConfigHistory = history;
                        }
                    }
                    else
                        RecentConfigHistory = new List<string> { newRecentConfigPath };
                }

                // A failed save is tried once more. A second failure goes to the outer catch and
                // is logged, and Reload is skipped.
                try { Settings.Default.Save(); }
                catch { Settings.Default.Save(); }
                Reload();
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);
            }
        }

        private static String ConcatString(RecentConfigurationInfo info)
        {
            // The date is written in invariant culture. A '#' in the file or module name gives
            // more than three parts, so ParseItem reads that entry as null.
            return info.FileName + '#' + info.DateTime.ToString(CultureInfo.InvariantCulture) + '#' + info.ModuleName;
        }

        public void RemoveItem(RecentConfigurationInfo info)
        {
            List<string> history = RecentConfigHistory;
            // Removes only the first entry whose text equals the re-encoded info. Entries produced
            // by ParseItem re-encode to their stored text.
            history.Remove(ConcatString(info));
            RecentConfigHistory = history;
            Reload();
        }

        public void Reload()
        {
            ClearNotExistsLogFileInHistory();
            if (RecentConfigHistory == null)
                return;

            List<RecentConfigurationInfo> listInfos = new List<RecentConfigurationInfo>();
            List<RecentConfigurationInfo> listNotExistsInfos = new List<RecentConfigurationInfo>();

            foreach (RecentConfigurationInfo item in RecentConfigHistory.Select(ParseItem).Where(item => item != null))
            {
                if (File.Exists(item.FileName)) listInfos.Add(item);
                else listNotExistsInfos.Add(item);
            }
            // Each RemoveItem call runs Reload again on the shortened history. The history is
            // re-read below, so those removals are kept.
            listNotExistsInfos.ForEach(RemoveItem);

            // Older entries for the same file are removed from the stored history, not only from
            // the list shown.
            List<string> history = RecentConfigHistory;
            // For each file, only entries carrying its latest date stay; ties on that date are all
            // kept.
            foreach (IGrouping<string, RecentConfigurationInfo> infos in listInfos.GroupBy(x => x.FileName))
            {
                DateTime max = infos.Max(x => x.DateTime);
                foreach (RecentConfigurationInfo info in infos)
                {
                    if (max == info.DateTime) continue;
                    history.Remove(ConcatString(info));
                    listInfos.Remove(info);
                }
            }
            RecentConfigHistory = history;

            // The comparison is inverted so that the newest entry comes first.
            listInfos.Sort((x1, x2) =>
            {
                switch (x1.DateTime.CompareTo(x2.DateTime))
                {
                    case -1: return 1;
                    case 0: return 0;
                    case 1: return -1;
                    default: return 0;
                }
            });

            // The shown collection is refilled asynchronously on the dispatcher. Until the first
            // such pass, VisibilityEmptyList holds its default value, Visible.
            Locator.VisualController.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    RecentConfigurationInfos.Clear();
                    listInfos.ForEach(x => RecentConfigurationInfos.Add(x));
                    VisibilityEmptyList = RecentConfigurationInfos.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                    RaisePropertyChanged("VisibilityEmptyList");
                }));
        }

        /// <summary>
        /// Checks no files. It keeps the first four readable entries in order and removes the rest.
        /// </summary>
        private void ClearNotExistsLogFileInHistory()
        {
            List<string> history = RecentConfigHistory;
            if (history == null || history.Count <= 0) return;
            int i = 0;
            do
            {
                try
                {
                    // Past index 3, each step removes the entry at i without advancing, so the
                    // loop ends once the count falls to i. With six entries and the second
                    // unreadable, that one is removed, the next three shift up, and the last is
                    // removed.
                    if (i > 3)
                    {
                        history.RemoveAt(i);
                        continue;
                    }

                    RecentConfigurationInfo info = ParseItem(history[i]);
                    if (info != null)
                    {
                        i++;
                        continue;
                    }
                    // An unreadable entry is removed without advancing i. An empty setting string
                    // gives one empty entry, which is removed here.
                    history.RemoveAt(i);
                }
                catch
                {
                    i++;
                }

            } while (history.Count > i);

            RecentConfigHistory = history;
            // Saved with one retry. There is no outer catch, so a second failure reaches the
            // caller of Reload, including the constructor.
            try { Settings.Default.Save(); }
            catch { Settings.Default.Save(); }
        }

        private RecentConfigurationInfo ParseItem(string savedItem)
        {
            RecentConfigurationInfo info = null;
            try
            {
                // Empty parts are dropped, so an empty file, date or module name leaves fewer than
                // three parts and the entry reads as null.
                string[] split = savedItem.Split(new[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                if (split.Length == 3)
                    info = new RecentConfigurationInfo(RemoveItem)
                    {
                        FileName = split[0],
                        DateTime = DateTime.Parse(split[1], CultureInfo.InvariantCulture),
                        ModuleName = split[2]
                    };
            }
            catch (Exception e)
            {
                // A date that DateTime.Parse rejects is logged, and the entry is read as null.
                LogManager.GetCurrentClassLogger().Error(e);
                info = null;
            }

            return info;
        }
    }
}
