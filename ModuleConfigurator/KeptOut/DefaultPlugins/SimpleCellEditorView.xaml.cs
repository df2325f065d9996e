using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ModuleConfigurator.DefaultPlugins
{
    public partial class SimpleCellEditorView : ResourceDictionary
    {
        public SimpleCellEditorView()
        {
            InitializeComponent();
        }
        private void SelectText(object sender)
        {
            var textBox = sender as TextBox;
            if (textBox == null) return;
            // Tag is bound to the view model in the template, so the cast throws for any other
            // Tag. With no string value the box is cleared rather than selected.
            if (((SimpleCellEditorViewModel) textBox.Tag)._stringValue == null)
                textBox.Clear();
            else textBox.SelectAll();
        }
        
        /// <summary>
        /// A click on an unfocused box only moves focus here. Focusing raises GotKeyboardFocus,
        /// which runs SelectText; the click is marked handled so it places no caret.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null || textBox.IsKeyboardFocusWithin) return;
            textBox.Focus();
            e.Handled = true;
        }

        private void FocusElement_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectText(sender);
        }

        private void FocusElement_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SelectText(sender);
        }
    }
}
