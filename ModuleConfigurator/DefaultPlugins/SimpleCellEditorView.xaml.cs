/*
 * Code-behind with text box handlers for the simple cell editor. One handler selects the box's
 * text, or clears it when the view model holds no value. The other makes a click on an unfocused
 * box only give it focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ModuleConfigurator.DefaultPlugins {
    public partial class SimpleCellEditorView {
        public SimpleCellEditorView() {
            InitializeComponent();
        }
        private void SelectText(object sender, RoutedEventArgs e) {
            var tb = sender as TextBox;
            if (tb != null) {
                // The box's Tag must hold the SimpleCellEditorViewModel. A null field means the
                // box shows the resource "no value" text, which is cleared instead of selected.
                if (((SimpleCellEditorViewModel)tb.Tag)._stringValue == null)
                    tb.Clear();
                else
                    tb.SelectAll();
            }
        }

        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e) {

            TextBox tb = sender as TextBox;
            if (tb != null) {
                if (!tb.IsKeyboardFocusWithin) {
                    tb.Focus();
                    // Marking the click handled stops it from placing the caret, so the box only
                    // gains focus.
                    e.Handled = true;
                }
            }
        }
    } }
