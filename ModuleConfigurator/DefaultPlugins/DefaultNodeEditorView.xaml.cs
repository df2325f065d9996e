/*
 * Code-behind for a WPF user control that edits the parameters of one group in a DataGrid. The
 * ViewModel property raises PropertyChanged when assigned, so XAML bindings to it update when
 * another view model is swapped in after construction. Moving to a new current cell shows that
 * row's additional info, focuses the cell's element named "FocusElement" and briefly highlights
 * the info text. Ctrl+Shift+C copies the selected parameters' names to the clipboard, one per
 * line.
 */
using ModuleConfigurator.ViewModel;
using System;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ModuleConfigurator.DefaultPlugins
{
    public partial class DefaultNodeEditorView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for ViewModel; it stays null after the parameterless constructor until a
        /// caller assigns the property.
        /// </summary>
        private DefaultNodeEditorViewModel _viewModel;

        #region Constructors
        /// <summary>
        /// ViewModel is assigned before InitializeComponent, so the view model already exists when
        /// the XAML elements are created; no PropertyChanged subscriber can exist yet at that
        /// point.
        /// </summary>
        public DefaultNodeEditorView(DefaultNodeEditorViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Leaves ViewModel null; the owner assigns it later through the property, which raises the
        /// change notification.
        /// </summary>
        public DefaultNodeEditorView() => InitializeComponent();
        #endregion

        #region Public Properties

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the same instance is
        /// assigned again.
        /// </summary>
        public DefaultNodeEditorViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                // The handler is copied to a local first, so an unsubscribe between the null check
                // and the call cannot leave a null delegate to invoke.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("ViewModel"));
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set on the value column's cell template, so every row gets it when it is realized,
        /// including rows scrolled into view or shown for another view model later.
        /// </summary>
        private void cellEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            ((ParameterViewModel)((sender as ContentControl)?.Content)).UpdateValueEditor();
        }

        /// <summary>
        /// Runs when the grid's current cell moves. It updates the shared info text block, gives
        /// keyboard focus to the cell's editor and flashes the info text whenever it has something
        /// to show.
        /// </summary>
        private void GridParameters_OnCurrentCellChanged(object sender, EventArgs e)
        {
            DataGrid grid = (DataGrid)sender;
            ParameterViewModel parameter = (ParameterViewModel)grid.CurrentItem;
            // CurrentItem is null when no row is current, for example while the grid is being
            // cleared; nothing is updated then.
            if (parameter == null) return;
            // Looked up by name in the name scope the grid belongs to, so the text block must be
            // declared under that name in the XAML.
            TextBlock additionalInfoTextBlock = (TextBlock)grid.FindName("additionalInfo");
            additionalInfoTextBlock.Visibility = string.IsNullOrEmpty(parameter.Parameter.AdditionalInfo) ? Visibility.Collapsed : Visibility.Visible;
            additionalInfoTextBlock.Text = parameter.Parameter.AdditionalInfo;

            // The element named "FocusElement" is searched for inside the current cell's content;
            // it gets focus only when the parameter's editor is enabled.
            var currentCellValueElement = GetVisualChild(grid.CurrentCell.Column.GetCellContent(parameter), "FocusElement");
            if (currentCellValueElement != null && parameter.IsEnabledValueEditor)
                currentCellValueElement.Focus();
            // The highlight runs on a worker task, so the half-second pause never blocks the UI
            // thread; both brush changes are sent back through the dispatcher because the text
            // block belongs to that thread.
            if (additionalInfoTextBlock.Visibility == Visibility.Visible)
                Task.Factory.StartNew(() =>
                {
                    Locator.VisualController.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        additionalInfoTextBlock.Background = Brushes.DodgerBlue;
                        additionalInfoTextBlock.Foreground = Brushes.White;
                    }));
                    // Keeps the blue highlight visible for 500 ms before the second dispatched
                    // action restores a transparent background and black text.
                    Thread.Sleep(500);
                    Locator.VisualController.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        additionalInfoTextBlock.Background = Brushes.Transparent;
                        additionalInfoTextBlock.Foreground = Brushes.Black;
                    }));
                });
        }

        /// <summary>
        /// Depth-first, pre-order search below parent. Each child is checked by Name before its own
        /// subtree, and the first match is returned; parent itself is never checked. It returns
        /// null when nothing matches.
        /// </summary>
        public static FrameworkElement GetVisualChild(Visual parent, string name)
        {
            FrameworkElement child = null;
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                var fe = v as FrameworkElement;
                if (fe != null && fe.Name == name)
                {
                    return fe;
                }
                child = GetVisualChild(v, name);
                if (child != null)
                {
                    return child;
                }
            }
            return child;
        }

        /// <summary>
        /// Ctrl+Shift+C with exactly these two modifiers copies the names of the selected
        /// parameters; any other key or modifier combination returns without changes.
        /// </summary>
        private void GridParameters_OnKeyDown(object sender, KeyEventArgs e)
        {
            var selected = ((DataGrid)sender).SelectedItems;
            if (e.Key != Key.C || e.KeyboardDevice.Modifiers != (ModifierKeys.Control | ModifierKeys.Shift)) return;

            var stringBuilder = new StringBuilder();
            foreach (ParameterViewModel parameter in selected)
            {
                stringBuilder.Append(parameter.Name);
                stringBuilder.AppendLine();
            }
            // Only the trailing line break is removed: rows "A" and "B" give "A\r\nB".
            Clipboard.SetText(stringBuilder.ToString().TrimEnd('\r', '\n'));
        }
    }
}
