/*
 * Keeps one log tab per communicator in a static dictionary that outlives the window, and shows
 * these tabs in a single lazily created topmost window. Registration builds each tab on the visual
 * controller's dispatcher. It subscribes a handler that forwards communication state events to the
 * tab's view model, and stores that handler in the tab's Tag so unregistration can detach it.
 * Closing the window empties its tab control and drops the instance, and the next window reinserts
 * every stored tab when it loads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ModuleConfigurator.Interfaces.Communicators;

namespace ModuleConfigurator
{
    public partial class LogWindow
    {
        /// <summary>
        /// This stays null while no window is open, so Instance creates a fresh window after each
        /// close.
        /// </summary>
        private static LogWindow _instance;
        /// <summary>
        /// The dictionary is static, so tabs and subscriptions survive closing the window.
        /// </summary>
        private static readonly Dictionary<ICommunicator, TabItem> Items =
            new Dictionary<ICommunicator, TabItem>();
        private LogWindow() =>
            InitializeComponent();

        public static LogWindow Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LogWindow {Topmost = true};
                    _instance.Closed += (s, e) =>
                    {
                        // Emptying the closed window's tab control lets the same TabItem objects
                        // be added to the next window.
                        _instance.TabControl.Items.Clear();
                        _instance = null;
                    };
                }
                return _instance;
            }
        }

        private void LogWindow_OnLoaded(object sender, RoutedEventArgs e) =>
            Dispatcher.Invoke(new Action(() =>
            {
                // Each tab goes to index 0 and is selected, so the order reverses. For example, A,
                // B, C enumerated end up as C, B, A, with C selected.
                foreach (KeyValuePair<ICommunicator, TabItem> item in Items)
                {
                    Instance.TabControl.Items.Insert(0, item.Value);
                    Instance.TabControl.SelectedIndex = 0;
                }
            }));

        public static void UnregisterCommunicationLogger(ICommunicator communicator)
        {
            if (communicator == null || !Items.ContainsKey(communicator)) 
                return;

            TabItem item = Items[communicator];
            Items.Remove(communicator);
            // The tab's Tag holds the handler that feeds it, so the communicator lets go of the tab.
            communicator.CommunicationStateEvent -= (EventHandler<CommunicationStateEventArgs>)item.Tag;

            // With no window open, only the dictionary entry and the subscription are removed.
            if (_instance == null)
                return;

            Instance.TabControl.Items.Remove(item);
        }

        public static void RegisterCommunicationLogger(string headerLog, ICommunicator communicator)
        {
            if (communicator == null)
                return;

            if (Items.ContainsKey(communicator))
            {
                // Re-registering a known communicator only renames its tab; no second handler is
                // subscribed.
                Items[communicator].Header = headerLog;
            }
            else
            { 
            Locator.VisualController.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Two registrations queued before either runs both miss the key above; the second
                // only renames the tab the first made.
                if (Items.ContainsKey(communicator))
                {
                    Items[communicator].Header = headerLog;
                    return;
                }
                TabItem tab = new TabItem
                {
                    Header = headerLog
                };
                Items.Add(communicator, tab);

                CommunicationLoggerSettingsViewModel content = new CommunicationLoggerSettingsViewModel();
                EventHandler<CommunicationStateEventArgs> handler = (s, e) =>
                {
                    // Events that arrive while no window is open are dropped.
                    if (_instance == null)
                        return;
                    content.SendTheMessageToRichTextBox(e, ClearingLog);
                    // Only the first event handled after a clear request, from whichever
                    // communicator, receives true.
                    ClearingLog = false;
                };
                communicator.CommunicationStateEvent += handler;

                tab.Content = content;
                tab.Tag = handler;

                // Without an open window, the tab is only stored; LogWindow_OnLoaded adds it when
                // a window loads.
                if (_instance == null) 
                    return;
                Instance.TabControl.Items.Add(tab);
                tab.IsSelected = true;
            }));
            }
        }

        /// <summary>
        /// Sets the shared flag that the next handled event consumes.
        /// </summary>
        private void ClearingLogWindow(object sender, RoutedEventArgs e) =>
            ClearingLog = true;
        public static bool ClearingLog { get; set; }
    }
}
