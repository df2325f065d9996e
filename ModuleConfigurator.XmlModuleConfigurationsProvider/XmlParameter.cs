using System;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
    /// <summary>
    /// A parameter of the layout. Its module value is taken from the register each time the
    /// register's content is read.
    /// </summary>
    public class XmlParameter : IParameter
    {
        private object currentValue;
        private string currentValueString;
        private object moduleValue;
        private IRegister register;

        public string Name { get; set; }
        public string Tag { get; set; }
        public string Description { get; set; }
        public string AdditionalInfo { get; set; }
        public IFormatMeasure Format { get; set; }
        public IAvailabilityChecker FirmWareAvailabilityChecker { get; set; }
        public bool IsRefreshing { get; set; }
        public IDataType DataType { get; set; }
        public IParameterGroup ParameterGroup { get; set; }
        public string TagsPath { get; set; }
        public bool IsPrivateWriteAccess { get; set; }
        public string SeparatorGroupName { get; set; }
        public bool ImmediateWrite { get; set; }

        /// <summary>
        /// Whether the parameter has a value to show in a report: not for write-only registers or
        /// those with no access.
        /// </summary>
        public bool IsReporting => Register.AccessMode != ERegisterAccessMode.WriteOnly && Register.AccessMode != ERegisterAccessMode.PrivateWriteOnly &&
                                   Register.AccessMode != ERegisterAccessMode.None;

        public IRegister Register
        {
            get => register;
            set
            {
                if (register != null) register.ContentChanged -= RegisterContentChanged;
                register = value;
                if (register != null) register.ContentChanged += RegisterContentChanged;
            }
        }

        public object CurrentValue
        {
            get => currentValue;
            set
            {
                currentValue = value;
                currentValueString = null;
                ModuleValueOrCurrentValueChanged?.Invoke(this, new ValueChangedEventArgs(moduleValue, currentValue, false, true));
            }
        }

        public object ModuleValue
        {
            get => moduleValue;
            set
            {
                moduleValue = value;
                ModuleValueOrCurrentValueChanged?.Invoke(this, new ValueChangedEventArgs(moduleValue, currentValue, true, false));
            }
        }

        /// <summary>
        /// The current value as text; a text set here (an editor's report text) stands until the
        /// current value changes.
        /// </summary>
        public string CurrentValueString
        {
            get => currentValueString ?? (currentValue == null ? null : DataType.ConvertToString(currentValue, Format));
            set => currentValueString = value;
        }

        public bool ModuleValueIsNotEqualCurrentValue => !DataType.IsEqualsValues(moduleValue, currentValue);

        public event EventHandler<ValueChangedEventArgs> ModuleValueOrCurrentValueChanged;

        /// <summary>
        /// This parameter shares the register of parameter; when both have the same data type they
        /// are one value shown twice, and this one follows the other's current value.
        /// </summary>
        public void RegisterDependencyParameter(XmlParameter parameter)
        {
            parameter.ModuleValueOrCurrentValueChanged += (s, e) =>
            {
                if (e.IsCurrentValueChanged && ReferenceEquals(DataType, parameter.DataType) && !DataType.IsEqualsValues(currentValue, e.CurrentValue))
                    CurrentValue = e.CurrentValue;
            };
        }

        /// <summary>
        /// A copy of the values, without the subscribers.
        /// </summary>
        public object Clone()
        {
            var clone = (XmlParameter)MemberwiseClone();
            clone.ModuleValueOrCurrentValueChanged = null;
            return clone;
        }

        /// <summary>
        /// The current value as text.
        /// </summary>
        public override string ToString()
        {
            return DataType.ConvertToString(currentValue, Format);
        }

        private void RegisterContentChanged(IRegister changedRegister)
        {
            ModuleValue = DataType.FetchValue(changedRegister.Content, 0);
        }
    }
}
