/*
 * Event handlers for a resource dictionary that shows a module layout. Each handler reaches the
 * ModuleLayoutViewModel through the sending element's Tag, or reaches a node through its
 * DataContext. The handlers pass tree selections and Enter presses in the search box to that view
 * model, and they copy node names to the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModuleConfigurator.DefaultPlugins;

namespace ModuleConfigurator.View
{
    public partial class ModuleLayoutView : ResourceDictionary
    {
        public ModuleLayoutView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selections that are not a DefaultNodeEditorViewModel, including a cleared selection with
        /// a null NewValue, are ignored; otherwise the editor is both stored in DefaultNodeEditor
        /// and passed to SetEditor.
        /// </summary>
        private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is DefaultNodeEditorViewModel)
            {
                var editor = (DefaultNodeEditorViewModel) e.NewValue;

                // устанавливаем редактор выбранному элементу
                ((ViewModel.ModuleLayoutViewModel) ((FrameworkElement) sender).Tag).DefaultNodeEditor =
                    editor;

                // устанавливаем редактор выбранному элементу
                ((ViewModel.ModuleLayoutViewModel) ((FrameworkElement) sender).Tag).SetEditor (editor);
            }
        }

        /// <summary>
        /// Only the Return key runs the search, and it does so on key release.
        /// </summary>
        private void SearchTextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            ((ViewModel.ModuleLayoutViewModel) ((FrameworkElement) sender).Tag).SearchCommand.Execute (null);
        }

        /// <summary>
        /// The DataContext must be a DefaultNodeEditorViewModel; setting IsSelected makes a right
        /// click select the node.
        /// </summary>
        private void Border_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // устанавливаем выбранность
            ((DefaultNodeEditorViewModel) ((FrameworkElement) sender).DataContext).IsSelected = true;
        }

        private void TreeView_OnKeyDown(object sender, KeyEventArgs e)
        {
            var tree = (TreeView) sender;
            // The modifiers must be exactly Ctrl and Shift, so Ctrl+C alone or Ctrl+Alt+Shift+C do
            // nothing; the selected item is cast to DefaultNodeEditorViewModel.
            if (e.Key == Key.C && (((tree.SelectedItem != null) && (e.KeyboardDevice.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift)))))
            {
                // копируем в буфер обмена полное имя параметра (идентификатор конфигуратора)
                var text = ((DefaultNodeEditorViewModel) tree.SelectedItem).ParameterGroup.Name;
                Clipboard.SetText (text);
            }
        }
    }
}
