/*
 * Wraps one configuration parameter as a grid row. It derives display text, tooltips and
 * enablement from the parameter, its register and the user's rights, and creates a cell editor for
 * the value on first use. Edits flow from the editor's ValueChanged event through the data type's
 * TryParse into CurrentValue, and each real change goes to addCommandAction as a
 * ParameterUndoCommand. Module value changes arrive through the parameter's event, may overwrite
 * the current value, and rerun the module/current comparison that the owning group uses.
 * UpdateValueEditor pushes values back into the editor and does nothing until the editor exists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.DefaultPlugins;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.Plugins;
using ModuleConfigurator.Properties;
using ModuleConfigurator.XmlModuleConfigurationsProvider;

namespace ModuleConfigurator.ViewModel
{
    public class ParameterViewModel : ViewModelBase
    {
        /// <summary>
        /// Called with each undo entry this row creates; what happens to the entry is up to the
        /// caller.
        /// </summary>
        private readonly Action<ISimpleCommand> addCommandAction;

        /// <summary>
        /// Handed to the cell editor as its host when the editor is created; it is not used for
        /// anything else here.
        /// </summary>
        private readonly ModuleLayoutViewModel configurationViewModel;

        private bool accent;

        private bool isFoundTextMatched;

        public EventHandler ShowAccentEvent;

        /// <summary>
        /// Stays null until ValueEditor is first read and is then kept. While it is null,
        /// UpdateValueEditor does nothing.
        /// </summary>
        private CellValueEditorBase valueEditor;

        private bool valueIsNotValid;

        public ParameterViewModel(
            IParameter parameter,
            Action<ISimpleCommand> _addCommandAction,
            DefaultNodeEditorViewModel groupViewModel,
            ModuleLayoutViewModel _configurationViewModel)
        {
            Parameter = parameter;
            // Every change notification reruns the comparison. Only a module value change can also
            // overwrite the current value and refresh the editor.
            parameter.ModuleValueOrCurrentValueChanged += (s, e) =>
            {
                if (e.IsModuleValueChanged)
                {
                    // The module value replaces the current one when nothing has been entered yet
                    // or the register is read-only, so read-only rows show what the module
                    // reports.
                    if (Parameter.CurrentValue == null || Parameter.Register.AccessMode == ERegisterAccessMode.ReadOnly)
                        Parameter.CurrentValue = Parameter.ModuleValue;
                    UpdateValueEditor();
                }

                CompareModuleValueWithCurrentValue();
            };
            addCommandAction = _addCommandAction;
            configurationViewModel = _configurationViewModel;
            GroupViewModel = groupViewModel;
            ClearValueCommand = new RelayCommand(ResetToNullValue);
        }

        public Visibility TextBoxWithTipVisibility
        {
            get
            {
                // Visible only to users with the ModuleDebugger right. TextBoxWithoutTipVisibility
                // is its exact complement, so one of the two text boxes is visible at a time.
                return !Locator.UserRights.Contains(EUserRight.ModuleDebugger)
                           ? Visibility.Collapsed
                           : Visibility.Visible;
            }
        }

        public Visibility TextBoxWithoutTipVisibility
        {
            get { return TextBoxWithTipVisibility != Visibility.Visible ? Visibility.Visible : Visibility.Collapsed; }
        }

        public DefaultNodeEditorViewModel GroupViewModel { get; private set; }

        public IParameter Parameter { get; private set; }

        public string BitOffset
        {
            get
            {
                // Bit position and width exist only on the enum data type of the XML provider. Any
                // other type, or a missing value, shows "-"; BitLength below follows the same
                // rule.
                var type = Parameter.DataType as XmlModuleConfigurationsProviderDataTypes.DataTypes.EnumDataType;
                return type != null ? type.BitOffset.HasValue ? type.BitOffset.Value.ToString() : "-" : "-";
            }
        }

        public string BitLength
        {
            get
            {
                var type = Parameter.DataType as XmlModuleConfigurationsProviderDataTypes.DataTypes.EnumDataType;
                return type != null ? type.BitLength.HasValue ? type.BitLength.Value.ToString() : "-" : "-";
            }
        }

        public bool IsFoundTextMatched
        {
            get { return isFoundTextMatched; }
            set
            {
                isFoundTextMatched = value;
                RaisePropertyChanged("IsFoundTextMatched");
                // Clearing the match only raises the notification. Setting it marks the group as
                // containing a match and calls ExpandAllParentGroups on the group.
                if (!isFoundTextMatched) return;
                GroupViewModel.IsContainsParametersWithFoundTextMatched = true;
                GroupViewModel.ExpandAllParentGroups(GroupViewModel, true);
            }
        }

        public string Name
        {
            get
            {
                // Example: name "Speed" with unit "rpm" gives "Speed, rpm". A null format or an
                // empty unit gives the bare name.
                return Parameter.Format != null && !string.IsNullOrEmpty(Parameter.Format.UnitMeasure)
                           ? Parameter.Name + ", " + Parameter.Format.UnitMeasure
                           : Parameter.Name;
            }
        }
        public string Address
        {
            get { return XmlConfigurationParser.GetAddressAsString(Parameter.Register); }
        }

        public Visibility DisableValueEditorBorderVisibility
        {
            get { return !IsEnabledValueEditor ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool IsEnabledValueEditor
        {
            get
            {
                // Editable when the register is not read-only and the parameter either lacks
                // private write access or the user holds the matching right. A read-only register
                // disables editing regardless of rights.
                return (!Parameter.IsPrivateWriteAccess || Locator.UserRights.Contains(EUserRight.PrivateWriteAccessParametersWriteToModule)) && Parameter.Register.AccessMode != ERegisterAccessMode.ReadOnly;
            }
        }

        public bool Accent
        {
            get { return accent; }
            set
            {
                accent = value;
                RaisePropertyChanged("Accent");
            }
        }

        public string ResetBtnToolTip
        {
            get { return String.Format(Resources.ResetValue, Environment.NewLine); }
        }

        public bool CurrentValueIsNotEqualModuleValue { get; private set; }

        public ICommand ClearValueCommand { get; private set; }

        public CellValueEditorBase ValueEditor
        {
            get
            {
                // Reading this property creates the editor on first use, so the first binding to
                // it or the first ReportValue read triggers the plugin lookup.
                LoadValueEditor();
                return valueEditor;
            }
        }

        public bool ValueIsNotValid
        {
            get { return valueIsNotValid; }
            set
            {
                valueIsNotValid = value;
                RaisePropertyChanged("ValueIsNotValid");
            }
        }

        public string GroupName
        {
            get { return Parameter.SeparatorGroupName; }
        }

        public bool ToolTipDescriptionEnabled
        {
            get { return !String.IsNullOrEmpty(Parameter.Description); }
        }

        public string ToolTipDescription
        {
            get { return !String.IsNullOrEmpty(Parameter.Description) ? Parameter.Description : "-"; }
        }

        public string ToolTipCurrentValue
        {
            get { return Parameter.CurrentValue != null ? Parameter.CurrentValue.ToString() : "null"; }
        }

        public string ToolTipModuleValue
        {
            get { return Parameter.ModuleValue != null ? Parameter.ModuleValue.ToString() : "null"; }
        }

        public string ReportValue
        {
            get
            {
                return ValueEditor != null
                           ? ValueEditor.ReportValue
                           : Parameter.CurrentValue == null ? "null" : Parameter.CurrentValue.ToString();
            }
        }

        public string ToolTipAddress
        {
            get { return XmlConfigurationParser.GetAddressAsString(Parameter.Register); }
        }

        public string ToolTipIsRefreshing
        {
            get { return !Parameter.IsRefreshing ? "Нет" : "Да"; }
        }

        public void ResetToNullValue()
        {
            // A value that is already null has nothing to undo, so no entry is recorded. Otherwise
            // the entry, carrying the old value for Undo, is added before the value changes.
            if (Parameter.CurrentValue == null) return;
            addCommandAction(new ParameterUndoCommand(this, Parameter.CurrentValue, null));
            Parameter.CurrentValue = null;
            UpdateValueEditor();
        }

        public void SetDefaultValue()
        {
            // The default comes from the data type and is sized by the register content length,
            // starting at offset 0.
            var value = Parameter.DataType.DefaultValue(Parameter.Register.Content.Length, 0);
            addCommandAction(new ParameterUndoCommand(this, Parameter.CurrentValue, value));
            Parameter.CurrentValue = value;
            UpdateValueEditor();
        }

        public void CompareModuleValueWithCurrentValue()
        {
            // True only while a communication view exists, its selected communicator is connected,
            // the data type reports the two values as different, a current value is set and the
            // parameter is not refreshing. For example, a disconnected module never flags a
            // difference.
            CurrentValueIsNotEqualModuleValue =
                GroupViewModel.ConfigurationViewModel.CommunicationView != null &&
                GroupViewModel.ConfigurationViewModel.CommunicationView.SelectedCommunicator.Communicator.IsConnected &&
                !Parameter.DataType.IsEqualsValues(Parameter.ModuleValue, Parameter.CurrentValue) 
                && Parameter.CurrentValue != null && !Parameter.IsRefreshing;
            // The auto property has no notification of its own, so it is raised here. The group is
            // then asked to update its state for parameters that are not written.
            RaisePropertyChanged("CurrentValueIsNotEqualModuleValue");
            GroupViewModel.UpdateIsContainsNotWriteParameters();
        }

        public void CopyModuleValueToCurrentValue()
        {
            // Write-only registers are left untouched, and this copy records no undo entry.
            if (Parameter.Register.AccessMode == ERegisterAccessMode.WriteOnly) return;
            Parameter.CurrentValue = Parameter.ModuleValue;
            UpdateValueEditor();
        }

        public void CommitCurrentValue()
        {
            // Writes the current value through the data type into the register's Content buffer at
            // offset 0; read-only registers are skipped.
            if (Parameter.Register.AccessMode == ERegisterAccessMode.ReadOnly) return;
            Parameter.DataType.CommitValue(Parameter.CurrentValue, Parameter.Register.Content, 0);
        }

        public void ShowAccent()
        {
            // If the group was not selected, it becomes selected and Accent stays true. If it
            // already was, Accent is set true and then false at once, which raises two
            // notifications.
            bool isSelected = GroupViewModel.IsSelected;
            if (!GroupViewModel.IsSelected)
                GroupViewModel.IsSelected = true;
            Accent = true;
            if (!isSelected) return;
            Accent = false;
        }

        internal void UpdateValueEditor()
        {
            // LoadValueEditor calls this method itself once the editor exists, so the first value
            // still reaches the editor.
            if (valueEditor == null) return;
            if (Parameter.CurrentValue == null)
                valueEditor.UpdateValue(null);
            else
                valueEditor.UpdateValue(Parameter.DataType.ConvertToString(Parameter.CurrentValue, Parameter.Format));
            // Any value push clears the invalid flag, so an error mark left by a failed parse
            // disappears when the value is replaced, including by Undo or Redo.
            ValueIsNotValid = false;
        }

        private void LoadValueEditor()
        {
            if (valueEditor != null) return;
            // Editors are looked up by the data type's cell type name. When none is found,
            // SimpleCellEditorViewModel is used, and a warning is shown only if a name was
            // actually given.
            CellValueEditorBase pluginValueEditor = PluginHost.GetNewPluginInstanceByName<CellValueEditorBase>(
                Parameter.DataType.CellTypeName);
            if (pluginValueEditor != null)
            {
                valueEditor = pluginValueEditor;
            }
            else
            {
                if (!String.IsNullOrEmpty(Parameter.DataType.CellTypeName))
                    Locator.VisualController.ShowInfoMessage(
                        new InfoMessageData("Плагин ячейки '" + Parameter.DataType.CellTypeName + "' не найден",
                                            EInfoMessageType.Warning));
                valueEditor = new SimpleCellEditorViewModel();
            }
            // The editor receives the parameter and host before its first value, and the change
            // handler is attached last, after that initial value is shown.
            valueEditor.SetParameter(Parameter);
            valueEditor.SetHost(configurationViewModel);
            UpdateValueEditor();
            valueEditor.ValueChanged += ValueEditorValueChanged;
        }

        private void ValueEditorValueChanged(object sender, CellValueEditorValueChangedEventArgs e)
        {
            // A null string clears the value, and this path records no undo entry.
            if (e.StringValue == null)
            {
                Parameter.CurrentValue = null;
                UpdateValueEditor();
            }
            else
            {
                object value;
                if (Parameter.DataType.TryParse(e.StringValue, Parameter.Format, out value))
                {
                    // The old value is captured before the assignment so the undo entry can
                    // restore it.
                    var oldValue = Parameter.CurrentValue;
                    Parameter.CurrentValue = value;
                    UpdateValueEditor();
                    // Compared by value through the data type, so retyping the same number adds
                    // no entry.
                    if (!Parameter.DataType.IsEqualsValues(oldValue, Parameter.CurrentValue))
                        addCommandAction(new ParameterUndoCommand(this, oldValue, Parameter.CurrentValue));
                }
                else
                {
                    // Unparsable text keeps the old value and only raises the error flag, which
                    // the next UpdateValueEditor clears.
                    ValueIsNotValid = true;
                }
            }
        }
    }
}
