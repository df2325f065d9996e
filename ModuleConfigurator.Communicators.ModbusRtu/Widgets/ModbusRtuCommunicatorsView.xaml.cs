using System;
using System.Windows;
using System.Windows.Controls;

namespace ModuleConfigurator.Communicators.ModbusRtu.Widgets
{
    /// <summary>
    /// The communicators' settings templates, a ResourceDictionary the widgets hand to their view.
    /// </summary>
    public partial class ModbusRtuCommunicatorsView : ResourceDictionary
    {
        public ModbusRtuCommunicatorsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The port list is read again each time it opens, so newly plugged ports appear.
        /// </summary>
        private void ComPortNames_OnDropDownOpened(object sender, EventArgs e)
        {
            var bindingExpression = ((ComboBox) sender).GetBindingExpression(ItemsControl.ItemsSourceProperty);
            if (bindingExpression != null)
                bindingExpression.UpdateTarget();
        }
    }
}
