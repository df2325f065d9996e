/*
 * Keeps one topmost WPF window that shows a log tab for each registered communicator. A static
 * dictionary holds each communicator's tab across window lifetimes. Registering builds the tab,
 * its view model and a handler that forwards communication-state events. Unregistering detaches
 * the handler kept in the tab's Tag. Closing the window clears its tabs and drops the instance,
 * and loading a new one re-inserts every stored tab.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ModuleConfigurator.Interfaces.Communicators;

namespace ModuleConfigurator
{
	// ReSharper disable once RedundantExtendsListEntry
	public partial class LogWindow : Window
	{
		#region Private Statics

		/// <summary>
		/// Static so tabs and their handlers outlive a closed window; a reopened window refills
		/// from here on Loaded.
		/// </summary>
		private static readonly Dictionary<ICommunicator, System.Windows.Controls.TabItem> Items =
				new Dictionary<ICommunicator, System.Windows.Controls.TabItem>();

		#endregion

		#region Private Fields

		private static LogWindow _instance;
		#endregion

		#region Constructors

		private LogWindow() => InitializeComponent();

		#endregion

		#region Public Properties

		public static LogWindow Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new LogWindow { Topmost = true };
					// Clearing the tabs frees them to be parented by the next window, which the
					// getter builds once the field is null.
					_instance.Closed += (s, e) =>
					{
						_instance.TabControl.Items.Clear();
						_instance = null;
					};
				}
				return _instance;
			}
		}

		#endregion

		#region Static methods

		public static void UnregisterCommunicationLogger(ICommunicator communicator)
		{
			if (communicator == null || !Items.ContainsKey(communicator))
				return;

			var item = Items[communicator];
			Items.Remove(communicator);
			// The tab's Tag holds the handler that feeds it, so the communicator lets go of the tab.
			communicator.CommunicationStateEvent -= (EventHandler<CommunicationStateEventArgs>)item.Tag;

			// Checking the field rather than Instance avoids opening a window just to remove a
			// tab.
			if (_instance != null)
				Instance.TabControl.Items.Remove(item);
		}

		public static void RegisterCommunicationLogger(string headerLog, ICommunicator communicator)
		{
			if (communicator == null)
				return;

            // A communicator registered again only has its header renamed, so no second handler is
            // attached.
            if (Items.ContainsKey(communicator))
                    Items[communicator].Header = headerLog;
			else
            {
				Locator.VisualController.Dispatcher.BeginInvoke(
					new Action(() =>
					{
						CommunicationLoggerSettingsViewModel dataContext;

						System.Windows.Controls.TabItem tabItem;
						// Checked again on the dispatcher, since two queued registrations for one
						// communicator could both pass the outer check.
						if (Items.ContainsKey(communicator))
						{
							tabItem = Items[communicator];
							dataContext = tabItem.Content as CommunicationLoggerSettingsViewModel;
						}
						else
						{
							tabItem = new System.Windows.Controls.TabItem { Header = headerLog };
							Items.Add(communicator, tabItem);
							dataContext = new CommunicationLoggerSettingsViewModel();

							EventHandler<CommunicationStateEventArgs> handler = (s, e) =>
							{
								// Events keep arriving while the window is closed; they are
								// dropped rather than logged.
								if (_instance == null)
									return;
								dataContext.SendTheMessageToRichTextBox(e);
							};
							communicator.CommunicationStateEvent += handler;

							tabItem.Content = dataContext;
							tabItem.Tag = handler;
						}

						// With the window closed, the tab stays only in Items and is added on
						// Loaded; a reused tab is already in an open window.
						if (_instance == null || Instance.TabControl.Items.Contains(tabItem))
							return;
						Instance.TabControl.Items.Add(tabItem);
						tabItem.IsSelected=true;
					}));
            }
		}

		#endregion

		#region Event Handlers

		private void LogWindow_OnLoaded(object sender, RoutedEventArgs e)
		{
			Dispatcher.Invoke(
				new Action(() =>
				{
					foreach (var item in Items)
					{
						// Inserting each tab at index 0 reverses dictionary order and leaves the
						// last one selected.
						Instance.TabControl.Items.Insert(0, item.Value);
						Instance.TabControl.SelectedIndex = 0;
					}
				}));
		}

		#endregion
	}
}
