using System;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.XmlModuleConfigurationsProvider;
using ModuleConfigurator.XmlModuleConfigurationsProviderDataTypes.DataTypes;

namespace ModuleConfigurator.ViewModel
{
    /// <summary>
    /// One raw register of the debugger: a read fills Value from the register's bytes, and a
    /// value the user enters is committed to those bytes for the next write.
    /// </summary>
    public class DebugRegisterViewModel : ViewModelBase
    {
        private object value;

        public DebugRegisterViewModel(Action<DebugRegisterViewModel> remove, int address, bool useHex, EBaseType baseType,
            Action<int, bool, EBaseType> sendToAnalysis)
        {
            BaseType = baseType;
            DataType = new DataType(baseType);
            Register = new XmlRegister(address, useHex, DataType.GetByteLength());
            Register.ContentChanged += r =>
            {
                value = DataType.FetchValue(r.Content, 0);
                RaisePropertyChanged("Value");
            };
            RemoveCommand = new RelayCommand(() => remove(this));
            SendToAnalysisCommand = new RelayCommand(() => sendToAnalysis(address, useHex, baseType));
        }

        public IRegister Register { get; }

        public IDataType DataType { get; }

        public EBaseType BaseType { get; }

        public string Address => XmlConfigurationParser.GetAddressAsString(Register);

        /// <summary>
        /// Null until the register is read or a value is entered; text from the view is parsed by
        /// the register's data type.
        /// </summary>
        public object Value
        {
            get => value;
            set
            {
                this.value = value is string text ? DataType.Parse(text, null) : value;
                DataType.CommitValue(this.value, Register.Content, 0);
                RaisePropertyChanged("Value");
            }
        }

        public ICommand RemoveCommand { get; }

        public ICommand SendToAnalysisCommand { get; }
    }
}
