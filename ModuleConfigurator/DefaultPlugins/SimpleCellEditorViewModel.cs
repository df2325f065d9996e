using System;
using System.Globalization;
using System.Windows;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.Plugins;


namespace ModuleConfigurator.DefaultPlugins
{
    public class SimpleCellEditorViewModel : CellValueEditorBase
    {
        internal string _stringValue;

        public string StringValue
        {
            get { return _stringValue ?? Properties.Resources.SimpleCellEditorViewModel_NoValue; }
            set
            {
                // A format starting with X makes input read as hex and stored as decimal, e.g.
                // "1F" becomes "31"; a bad hex string throws out of the setter.
                _stringValue =
                    (Parameter.Format != null && !string.IsNullOrEmpty(Parameter.Format.StringFormat) 
                    && Parameter.Format.StringFormat.Length > 0 
                    && Parameter.Format.StringFormat.ToUpper()[0] == 'X') ?
                        long.Parse(value, NumberStyles.AllowHexSpecifier).ToString() : value;
                // Parsed as the value changed handler parses it, before the handler rewrites the
                // text.
                var isParsed = Parameter.DataType.TryParse(_stringValue, Parameter.Format, out var parsedValue);
                OnValueChanged(_stringValue);
                RaisePropertyChanged("StringValue");
                // Immediate write commits the parsed value into the register and sends it at once;
                // text that did not parse is not written. A failure is shown to the user rather
                // than thrown.
                if (Parameter.ImmediateWrite && isParsed)
                {
                    try
                    {
                        Parameter.DataType.CommitValue(parsedValue, Parameter.Register.Content, 0);
                        HostSupervisor.Communicator.Write(new IRegister[] { Parameter.Register }, false);
                    }
                    catch (Exception e)
                    {
                        Locator.VisualController.ShowInfoMessage(
                            new InfoMessageData(e.Message, EInfoMessageType.Error));
                    }
                }
            }
        }

        public override string Name => "SimpleCell";

        public override string ReportValue => StringValue;

        /// <summary>
        /// Sets the text without raising a value change or writing to the device, for refreshes
        /// that come from the model.
        /// </summary>
        public override void UpdateValue(string stringValue)
        {
            _stringValue = stringValue;
            RaisePropertyChanged("StringValue");
        }

        protected override ResourceDictionary GetResourceDictionary()
        {
            return new SimpleCellEditorView();
        }
    }
}
