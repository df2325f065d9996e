/*
 * Backs a custom message box dialog. The constructor takes a caption, message, button layout, icon
 * and result callback, and decides which of three button slots are visible, their captions and the
 * DialogResult each one reports. The view binds to these values, and a click runs a command that
 * passes the slot's result to the callback. Icon turns the WinForms icon into a brush each time it
 * is read.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Properties;
using ModuleConfigurator.Styles;
using NLog;
using NMessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using NDialogResult = System.Windows.Forms.DialogResult;

namespace ModuleConfigurator.ViewModel
{
    /// <summary>
    /// Custom message box with up to three buttons. Each button reports a WinForms DialogResult
    /// through the callback.
    /// </summary>
    public class MessageBoxViewModel
    {
        private readonly NMessageBoxIcon icon;
        /// <summary>
        /// Results for buttons the chosen layout does not use stay at the enum default,
        /// DialogResult.None.
        /// </summary>
        private readonly NDialogResult button1ClickResult;
        private readonly NDialogResult button2ClickResult;
        private readonly NDialogResult button3ClickResult;

        public MessageBoxViewModel(string _caption, string _message, MessageBoxButton _button, NMessageBoxIcon _icon,
            Action<NDialogResult> _result)
        {
            // The check runs first because every button command calls this callback. A null
            // callback would otherwise only fail later, on the first click.
            if (_result == null) throw new ArgumentNullException("_result");
            icon = _icon;
            Caption = _caption;
            Message = _message;
            // The commands are built before the switch assigns the result fields. This works
            // because each lambda reads its field when the button is clicked, not when the lambda
            // is made.
            Button1Click = new RelayCommand(() => _result(button1ClickResult));
            Button2Click = new RelayCommand(() => _result(button2ClickResult));
            Button3Click = new RelayCommand(() => _result(button3ClickResult));
           
            // Every slot starts hidden, and the switch shows only the slots the layout uses. With
            // OK, slots 2 and 3 stay hidden and their captions stay null.
            Button1Visibility = false;
            Button2Visibility = false;
            Button3Visibility = false;

            // Buttons fill from the left: OK, OK/Cancel, Yes/No or Yes/No/Cancel. Any other value
            // throws.
            switch (_button)
            {
                case MessageBoxButton.OK:
                    Button1Visibility = true;
                    Button1Caption = "OK";
                    button1ClickResult = NDialogResult.OK;
                    break;
                case MessageBoxButton.OKCancel:
                    Button1Visibility = true; Button1Caption = "OK"; button1ClickResult = NDialogResult.OK;
                    // Cancel sits in slot 2 here but in slot 3 for YesNoCancel. A view must read
                    // the caption and result per slot, not assume a fixed role for each button.
                    Button2Visibility = true; Button2Caption = Resources.Cancel; button2ClickResult = NDialogResult.Cancel;
                    break;
                case MessageBoxButton.YesNoCancel:
                    Button1Visibility = true; Button1Caption = Resources.Yes; button1ClickResult = NDialogResult.Yes;
                    Button2Visibility = true; Button2Caption = Resources.No; button2ClickResult = NDialogResult.No;
                    Button3Visibility = true; Button3Caption = Resources.Cancel; button3ClickResult = NDialogResult.Cancel;
                    break;
                case MessageBoxButton.YesNo:
                    Button1Visibility = true; Button1Caption = Resources.Yes; button1ClickResult = NDialogResult.Yes;
                    Button2Visibility = true; Button2Caption = Resources.No; button2ClickResult = NDialogResult.No;
                    break;
                default: throw new ArgumentOutOfRangeException("_button");
            }
        }

        public string Caption { get; private set; }

        public string Message { get; private set; }

        /// <summary>
        /// These are plain bools with private setters and no change notification. The layout is
        /// fixed once the constructor returns.
        /// </summary>
        public bool Button1Visibility { get; private set; }
        public bool Button2Visibility { get; private set; }
        public bool Button3Visibility { get; private set; }

        public string Button1Caption { get; private set; }
        public string Button2Caption { get; private set; }
        public string Button3Caption { get; private set; }

        /// <summary>
        /// Each command only passes its result to the callback. Closing the dialog, if it happens,
        /// is left to the callback.
        /// </summary>
        public ICommand Button1Click { get; private set; }
        public ICommand Button2Click { get; private set; }
        public ICommand Button3Click { get; private set; }

        public Brush Icon
        {
            get
            {
                try
                {
                    // In WinForms, Error and Stop share Hand's value, Warning shares
                    // Exclamation's, and Information shares Asterisk's, so those aliases land in
                    // the matching case. None and other values are logged and give no icon. A new
                    // dictionary is created on every read.
                    MessageBoxIcons icons = new MessageBoxIcons();
                    switch (icon)
                    {
                        case NMessageBoxIcon.Hand: return icons.Error;
                        case NMessageBoxIcon.Question: return icons.Question;
                        case NMessageBoxIcon.Exclamation: return icons.Warning;
                        case NMessageBoxIcon.Asterisk: return icons.Information;
                        // Throwing here sends unsupported icons to the catch below, so the dialog
                        // still shows, just without an icon.
                        default: throw new NotSupportedException(icon.ToString());
                    }
                }
                catch (Exception exception)
                {
                    // The log text names the icon, for example "Brush None" when no icon was
                    // requested.
                    LogManager.GetCurrentClassLogger().Error(exception, string.Format("Brush {0}", icon));
                    return null;
                }
            }
        }
    }
}
