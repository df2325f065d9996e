/*
 * UI services for the host: a dispatcher, info messages, dialogs, message boxes and a loading
 * dialog.
 */
using System;
using System.Windows.Forms;
using System.Windows;

namespace ModuleConfigurator.Interfaces
{
    /// <summary>
    /// Представление для UI при работе с Host.
    /// </summary>
    public interface IVisualController
    {
        IDispatcher Dispatcher { get; }

        void ShowInfoMessage(InfoMessageData infoMessageData);

        void ShowDialog(IDialogView view);

        /// <summary>
        /// Combines the WPF MessageBoxButton with the Windows Forms MessageBoxIcon and
        /// DialogResult, which is why both namespaces are imported.
        /// </summary>
        void ShowMessageBox(string message, MessageBoxButton buttons = MessageBoxButton.OK,
            MessageBoxIcon icon = MessageBoxIcon.Information, Action<DialogResult> result = null);

        Action ShowLoadingDialog();
    }
}
