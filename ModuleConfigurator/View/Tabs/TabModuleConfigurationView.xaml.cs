/*
 * Handlers for a tab header in a resource dictionary; each one finds its
 * TabModuleConfigurationViewModel in the sending element's Tag. The toggle button passes its state
 * to MultiCheckWithNotification, and a click on the border calls CheckWithNotification. The
 * border's opacity follows the mouse: it is 1 at rest, 0.8 on hover or after release, and 0.5
 * while pressed.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ModuleConfigurator.View.Tabs
{
    public partial class TabModuleConfigurationView : ResourceDictionary
    {
        public TabModuleConfigurationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checked and Unchecked make the same call; IsChecked.Value assumes a two-state button and
        /// would throw on null.
        /// </summary>
        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            ((TabModuleConfigurationViewModel)((FrameworkElement)sender).Tag).MultiCheckWithNotification(((ToggleButton)sender).IsChecked.Value);
        }
        private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ((TabModuleConfigurationViewModel)((FrameworkElement)sender).Tag).MultiCheckWithNotification(((ToggleButton)sender).IsChecked.Value);
        }

        /// <summary>
        /// Release restores the hover opacity of 0.8, since the pointer is still over the border.
        /// </summary>
        private void Border_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            ((TabModuleConfigurationViewModel)((FrameworkElement)sender).Tag).CheckWithNotification();
            ((FrameworkElement) sender).Opacity = 0.8;
        }

        private void Border_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            ((FrameworkElement)sender).Opacity = 0.5;
        }

        private void Border_OnMouseEnter(object sender, MouseEventArgs e)
        {
            ((FrameworkElement)sender).Opacity = 0.8;
        }

        private void Border_OnMouseLeave(object sender, MouseEventArgs e)
        {
            ((FrameworkElement)sender).Opacity = 1;
        }
    }
}
