/*
 * Holds the open tabs and builds the panel content from the checked ones. Checking a tab unchecks
 * the others. Every change of tabs, checks or alignment rebuilds a Grid that puts the content of
 * each checked tab in its own column (horizontal) or row (vertical), with a splitter between
 * neighbours. The ContentControl made for a tab's content is cached and moved into each new grid,
 * so existing views are reused rather than recreated, and the new grid is published through
 * Content.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Helpers;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.View.Tabs;

namespace ModuleConfigurator.ViewModel
{
	public class TabsPanelViewModel : ViewModelBase
	{
		readonly MainViewModel mainViewModel;
		Visibility alignmentVisibility;
		Alignment selectedAlignment;
		/// <summary>
		/// Holds one ContentControl per tab content, found by reference to that content; RemoveTab
		/// drops the entry of a closed tab.
		/// </summary>
		readonly List<ContentControl> existConfigEditors = new List<ContentControl>();

		public TabsPanelViewModel(MainViewModel mainViewModel)
		{
			this.mainViewModel = mainViewModel;
			// Tabs must exist before SelectedAlignment is set, because its setter rebuilds the
			// grid from Tabs. That first rebuild of an empty list makes the alignment selector
			// visible, which the next assignment undoes.
			this.Tabs = new ObservableCollection<ITab>();
			this.AlignmentsSource = new List<Alignment>
			{
				new Alignment(EAlignment.Vertical),
				new Alignment(EAlignment.Horizontal)
			};
			this.SelectedAlignment = this.AlignmentsSource[0];
			this.alignmentVisibility = Visibility.Collapsed;
		}

		public List<Alignment> AlignmentsSource { get; set; }

		public Alignment SelectedAlignment
		{
			get { return this.selectedAlignment; }
			set
			{
				this.selectedAlignment = value;
				this.RaisePropertyChanged(@"SelectedAlignment");
				this.UpdateCheckedTabsEditors();
			}
		}

		public Visibility AlignmentVisibility
		{
			get { return this.alignmentVisibility; }
			set
			{
				this.alignmentVisibility = value;
				this.RaisePropertyChanged(@"AlignmentVisibility");
			}
		}

		public ObservableCollection<ITab> Tabs { get; }
		public object Content { get; set; }

		public void RemoveTab(ITab tab)
		{
			this.Tabs.Remove(tab);
			this.existConfigEditors.Remove(this.existConfigEditors.Find(x => x.Content == tab.Content));
			// If tabs remain but none is checked, the last tab is checked. Otherwise the grid is
			// rebuilt from the remaining checked tabs, and when no tabs are left the alignment
			// selector is hidden.
			if (this.Tabs.Count > 0 && this.Tabs.ToList().FindAll(x => x.IsChecked).Count == 0)
			{
				this.Tabs[this.Tabs.Count - 1].CheckWithNotification();
			}
			else
			{
				this.UpdateCheckedTabsEditors();
				if (this.Tabs.Count == 0)
				{
					this.AlignmentVisibility = Visibility.Collapsed;
				}
			}
			if (this.Tabs.Count == 0)
			{
				// With no tabs left, the main view model is told to show the recent
				// configurations.
				this.mainViewModel.RecentConfigurationsVisible = true;
			}
		}

		public void AddTab(ITab tab)
		{
			// A non-null tab passed to the event unchecks every other tab, while a null one skips
			// that step; in both cases the grid is rebuilt.
			tab.CheckedChanged += t =>
			{
				if (t != null)
				foreach (var configTab in this.Tabs)
				{
					if (configTab != t)
					{
						configTab.IsChecked = false;
					}
				}
				this.UpdateCheckedTabsEditors();
			};
			
			// The duplicate check runs now, but the add runs later on the UI dispatcher; the
			// handler above is attached in either case.
			if (this.Tabs.ToList().Find(x => x == tab) == null)
			{
				Locator.VisualController.Dispatcher.BeginInvoke(new System.Action(() =>
				{
					this.Tabs.Add(tab);
					// After the add, if more than one tab is checked the new tab goes into
					// multi-check mode; otherwise it is checked on its own.
					if (this.Tabs.ToList().FindAll(x => x.IsChecked).Count > 1)
					{
						tab.MultiCheckWithNotification(true);
					}
					else
					{
						tab.CheckWithNotification();
					}
				}));
			}
		}

		internal int GetCheckedTabs() => this.Tabs.ToList().FindAll(x => x.IsChecked).Count;

		void UpdateCheckedTabsEditors()
		{
			var checkedTabs = this.Tabs.ToList().FindAll(x => x.IsChecked);
			// The selector is hidden only when exactly one tab is checked; it shows for zero or
			// for two or more.
			this.AlignmentVisibility = checkedTabs.Count == 1 ? Visibility.Collapsed : Visibility.Visible;
			var grid = new Grid();
			if (this.SelectedAlignment.Type == EAlignment.Horizontal)
			{
				int index = 0;
				foreach (var checkedTab in checkedTabs)
				{
					grid.ColumnDefinitions.Add(new ColumnDefinition());
					var binding = new Binding();
					var view = this.existConfigEditors.Find(x => x.Content == checkedTab.Content);
					// A new view is bound to the tab's content and cached. A cached view is first
					// taken out of the grid it was in, because a WPF element can be the child of
					// only one panel at a time.
					if (view == null)
					{
						view = new ContentControl();
						binding.Source = checkedTab.Content;
						view.SetBinding(ContentControl.ContentProperty, binding);
						this.existConfigEditors.Add(view);
					}
					else
					{
						((Grid)view.Parent).Children.Remove(view);
					}
					grid.Children.Add(view);

					Grid.SetColumn(view, index);
					index++;
					// Each tab except the last is followed by an auto-sized splitter column, so
					// three checked tabs give five columns: tab, splitter, tab, splitter, tab.
					if (checkedTabs.IndexOf(checkedTab) < checkedTabs.Count - 1)
					{
						// Добавление колонки под разделитель
						grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
						var splitter = new GridSplitter
						{
							Width = 7,
							Margin = new Thickness(3, 10, 3, 10),
							VerticalAlignment = VerticalAlignment.Stretch,
							HorizontalAlignment = HorizontalAlignment.Center
						};
						grid.Children.Add(splitter);
						Grid.SetColumn(splitter, index);
						index++;
					}
				}
			}
			// Mirrors the horizontal layout with rows: three tabs use rows 0, 2 and 4, with
			// splitters in rows 1 and 3.
			if (this.SelectedAlignment.Type == EAlignment.Vertical)
			{
				int index = 0;
				foreach (var checkedTab in checkedTabs)
				{
					grid.RowDefinitions.Add(new RowDefinition());
					var binding = new Binding();
					var view = this.existConfigEditors.Find(x => x.Content == checkedTab.Content);
					if (view == null)
					{
						view = new ContentControl();
						binding.Source = checkedTab.Content;
						view.SetBinding(ContentControl.ContentProperty, binding);
						this.existConfigEditors.Add(view);
					}
					else
					{
						((Grid)view.Parent).Children.Remove(view);
					}
					grid.Children.Add(view);

					Grid.SetRow(view, index);
					index++;
					if (checkedTabs.IndexOf(checkedTab) < checkedTabs.Count - 1)
					{
						// Добавление строки под разделитель
						grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
						var splitter = new GridSplitter
						{
							Height = 3,
							Margin = new Thickness(10, 0, 10, 0),
							Background = Brushes.DimGray,
							VerticalAlignment = VerticalAlignment.Center,
							HorizontalAlignment = HorizontalAlignment.Stretch
						};
						grid.Children.Add(splitter);
						Grid.SetRow(splitter, index);
						index++;
					}
				}
			}
			// Content is a plain auto-property, so the explicit notification is what makes the
			// view pick up the new grid.
			this.Content = grid;
			this.RaisePropertyChanged("Content");
		}

		/// <summary> Подсвечивает вкладки, имя конфигурации модуля которых совпадает с именем из configurationInfo </summary>
		/// <param name="configurationInfo">Информация из конфигурации</param>
		public void AccentConfigurations(IModuleLayoutInfo configurationInfo)
		{
			foreach (var tab in this.Tabs)
			{
				// Only module configuration tabs whose module name matches are accented. Other
				// tabs keep their current state, and ClearConfigurationAccents resets every tab.
				if (tab is TabModuleConfigurationViewModel configurationViewModel)
				{
					if (configurationInfo.Name == configurationViewModel.Model.ModuleConfiguration.ModuleInfo.Name)
					{
						configurationViewModel.IsAccented = true;
					}
				}
			}
		}

		public void ClearConfigurationAccents()
		{
			foreach (var tab in this.Tabs)
			{
				tab.IsAccented = false;
			}
		}

		public void Dispose()
		{
			// Each tab is disposed but stays in Tabs.
			foreach (var tab in this.Tabs)
			{
				tab.Dispose();
			}
		}
	}
}
