/*
 * Keeps the open tabs and builds panel content that shows every checked tab at once. When a tab
 * reports a check, the handler attached in AddTab unchecks the others. Each change of checked tabs
 * or alignment rebuilds a Grid with one cell per checked tab and a GridSplitter between
 * neighbours, laid out in columns or rows. Content controls are cached per tab content in
 * existConfigEditors, so a tab's view is moved between grids rather than recreated. Tabs are added
 * on the dispatcher asynchronously, and removing the last tab makes MainViewModel show the recent
 * configurations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.View.Tabs;

namespace ModuleConfigurator.ViewModel
{
    public class TabsPanelViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds one ContentControl per tab content, reused across rebuilds. Entries are found by
        /// comparing Content with the tab's content and are dropped in RemoveTab.
        /// </summary>
        private readonly List<ContentControl> existConfigEditors = new List<ContentControl>();

        private readonly MainViewModel mainViewModel;

        private Visibility alignmentVisibility;

        private Alignment selectedAlignment;

        public TabsPanelViewModel(MainViewModel _mainViewModel)
        {
            mainViewModel = _mainViewModel;
            // Tabs must exist before SelectedAlignment is set, because its setter rebuilds the
            // grid from Tabs.
            Tabs = new ObservableCollection<ITab>();
            AlignmentsSource = new List<Alignment>
                {
                    new Alignment(EAlignment.Vertical),
                    new Alignment(EAlignment.Horizontal)
                };
            SelectedAlignment = AlignmentsSource[0];
            // The rebuild triggered during construction sees zero checked tabs and sets
            // AlignmentVisibility to Visible. Writing the field here hides the alignment choice
            // again without raising a notification.
            alignmentVisibility = Visibility.Collapsed;
        }

        public List<Alignment> AlignmentsSource { get; set; }

        public Alignment SelectedAlignment
        {
            get { return selectedAlignment; }
            set
            {
                selectedAlignment = value;
                RaisePropertyChanged("SelectedAlignment");
                UpdateCheckedTabsEditors();
            }
        }

        public Visibility AlignmentVisibility
        {
            get { return alignmentVisibility; }
            set
            {
                alignmentVisibility = value;
                RaisePropertyChanged("AlignmentVisibility");
            }
        }

        public ObservableCollection<ITab> Tabs { get; private set; }

        public object Content { get; set; }

        public void RemoveTab(ITab tab)
        {
            Tabs.Remove(tab);
            // For a tab that never got a cached control, Find returns null and List.Remove(null)
            // just returns false.
            existConfigEditors.Remove(existConfigEditors.Find(x => x.Content == tab.Content));
            // If tabs remain but none is checked, the last one is checked. Otherwise the grid is
            // rebuilt directly, and with no tabs left the alignment choice is hidden.
            if (Tabs.Count > 0 && Tabs.ToList().FindAll(x => x.IsChecked).Count == 0)
            {
                Tabs[Tabs.Count - 1].CheckWithNotification();
            }
            else
            {
                UpdateCheckedTabsEditors();
                if (Tabs.Count == 0)
                    AlignmentVisibility = Visibility.Collapsed;
            }
            if (Tabs.Count == 0)
                mainViewModel.RecentConfigurationsVisible = true;
        }

        public void AddTab(ITab tab)
        {
            // A non-null tab argument unchecks every other tab, while a null argument leaves the
            // others alone. Either way the grid is rebuilt.
            tab.CheckedChanged += t =>
            {
                if (t != null)
                    foreach (ITab it in Tabs.Where(x => x != t))
                        it.IsChecked = false;
                UpdateCheckedTabsEditors();
            };
            if (Tabs.ToList().Find(x => x == tab) != null) return;
            // The add is queued with BeginInvoke, so the tab appears in Tabs only when the
            // dispatcher runs it, not when AddTab returns.
            Locator.VisualController.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                        {
                            Tabs.Add(tab);
                            // If more than one tab is checked after the add, the new tab goes into
                            // multi-check mode; otherwise it is checked alone.
                            if (Tabs.ToList().FindAll(x => x.IsChecked).Count > 1)
                                tab.MultiCheckWithNotification(true);
                            else
                                tab.CheckWithNotification();
                        }));
        }

        /// <summary>
        /// Returns how many tabs are checked, not the tabs themselves.
        /// </summary>
        internal int GetCheckedTabs()
        {
            return Tabs.ToList().FindAll(tab => tab.IsChecked).Count;
        }

        private void UpdateCheckedTabsEditors()
        {
            List<ITab> checkedTabs = Tabs.ToList().FindAll(x => x.IsChecked);
            // The alignment choice is hidden only when exactly one tab is checked. With none or
            // several it is shown.
            AlignmentVisibility = checkedTabs.Count == 1 ? Visibility.Collapsed : Visibility.Visible;
            // A new Grid is built on every call and assigned to Content, replacing the previous
            // one.
            var content = new Grid();
            if (SelectedAlignment.Type == EAlignment.Horizontal)
            {
                int i = 0;
                // Example with three checked tabs: columns 0, 2 and 4 hold the tabs, and
                // auto-width columns 1 and 3 hold splitters, five columns in all. The last tab
                // gets no splitter after it.
                foreach (ITab checkedTab in checkedTabs)
                {
                    content.ColumnDefinitions.Add(new ColumnDefinition());
                    var binding = new Binding();
                    ContentControl contControl = existConfigEditors.Find(x => x.Content == checkedTab.Content);
                    if (contControl == null)
                    {
                        contControl = new ContentControl();
                        binding.Source = checkedTab.Content;
                        contControl.SetBinding(ContentControl.ContentProperty, binding);
                        existConfigEditors.Add(contControl);
                    }
                    else
                        ((Panel) contControl.Parent).Children.Remove(contControl);
                    content.Children.Add(contControl);
                    Grid.SetColumn(contControl, i);
                    i++;
                    if (checkedTabs.IndexOf(checkedTab) < checkedTabs.Count - 1)
                    {
                        content.ColumnDefinitions.Add(
                            new ColumnDefinition {Width = new GridLength(0, GridUnitType.Auto)});
                        var splitter = new GridSplitter
                            {
                                Width = 7,
                                Margin = new Thickness(3, 10, 3, 10),
                                VerticalAlignment = VerticalAlignment.Stretch,
                                HorizontalAlignment = HorizontalAlignment.Center
                            };
                        content.Children.Add(splitter);
                        Grid.SetColumn(splitter, i);
                        i++;
                    }
                }
            }
            // The vertical layout mirrors the horizontal one, using rows, auto-height splitter
            // rows and a thinner gray splitter.
            if (SelectedAlignment.Type == EAlignment.Vertical)
            {
                int i = 0;
                foreach (ITab checkedTab in checkedTabs)
                {
                    content.RowDefinitions.Add(new RowDefinition());
                    var binding = new Binding();
                    ContentControl contControl = existConfigEditors.Find(x => x.Content == checkedTab.Content);
                    if (contControl == null)
                    {
                        contControl = new ContentControl();
                        binding.Source = checkedTab.Content;
                        contControl.SetBinding(ContentControl.ContentProperty, binding);
                        existConfigEditors.Add(contControl);
                    }
                    else
                        ((Panel) contControl.Parent).Children.Remove(contControl);
                    content.Children.Add(contControl);
                    Grid.SetRow(contControl, i);
                    i++;
                    if (checkedTabs.IndexOf(checkedTab) < checkedTabs.Count - 1)
                    {
                        content.RowDefinitions.Add(
                            new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)});
                        var splitter = new GridSplitter
                            {
                                Height = 3,
                                Margin = new Thickness(10, 0, 10, 0),
                                Background = Brushes.DimGray,
                                VerticalAlignment = VerticalAlignment.Center,
                                HorizontalAlignment = HorizontalAlignment.Stretch
                            };
                        content.Children.Add(splitter);
                        Grid.SetRow(splitter, i);
                        i++;
                    }
                }
            }

            Content = content;
            // Content is a plain auto property, so its change is raised here.
            RaisePropertyChanged("Content");
        }

        public void AccentConfigurations(IModuleLayoutInfo configurationInfo)
        {
            foreach (ITab it in Tabs)
            {
                var tab = it as TabModuleConfigurationViewModel;
                // Only module configuration tabs whose module name matches are accented. Accents
                // already set on other tabs are not cleared here; ClearConfigurationAccents resets
                // them all.
                if (tab != null && configurationInfo.Name == tab.Model.ModuleConfiguration.ModuleInfo.Name) tab.IsAccented = true;
            }
        }

        public void ClearConfigurationAccents()
        {
            foreach (ITab tab in Tabs)
                tab.IsAccented = false;
        }

        public void Dispose()
        {
            foreach (IDisposable tab in Tabs)
                tab.Dispose();
        }
    }
}
