/*
 * Edits a parameter's value as plain text. The setter turns hex-formatted input into decimal and
 * stores it. It then reports the value through OnValueChanged and notifies the view. For
 * immediate-write parameters, it also writes the parameter's register through the host
 * communicator and shows any error as an info message. UpdateValue only refreshes the text.
 */
using System;
using System.Globalization;
using System.Windows;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Plugins;
using ModuleConfigurator.Properties;
using ModuleConfigurator.XmlModuleConfigurationsProvider;

namespace ModuleConfigurator.DefaultPlugins {
    public class SimpleCellEditorViewModel : CellValueEditorBase {
        /// <summary>
        /// It stays null until a value arrives, and the getter shows the resource "no value" text
        /// in its place. The field is internal so the view can tell the two cases apart.
        /// </summary>
        internal string _stringValue;

        public string StringValue {
            get { return _stringValue ?? Resources.SimpleCellEditorViewModel_NoValue; }
            set {
                // A format starting with X or x means hex input, which is stored in decimal: "1F"
                // is stored as "31". Input that is not plain hex digits throws, and so does a "0x"
                // prefix.
                if (this.Parameter.Format != null && !String.IsNullOrEmpty(this.Parameter.Format.StringFormat) && this.Parameter.Format.StringFormat.Length > 0 && this.Parameter.Format.StringFormat.ToUpper()[0] == 'X')
                    this._stringValue = long.Parse(value, NumberStyles.AllowHexSpecifier).ToString();
                else
                    this._stringValue = value;
                this.OnValueChanged(this._stringValue);
                this.RaisePropertyChanged("StringValue");
                // Write failures are caught and shown, not thrown, so the value is kept and
                // reported even when writing fails.
                if (Parameter.ImmediateWrite) {
                    try {
                        HostSupervisor.Communicator.Write(new[] { this.Parameter.Register }, false);
                    } catch (Exception exception) {
                        Locator.VisualController.ShowInfoMessage(new InfoMessageData(exception.Message, EInfoMessageType.Error));
                    }
                }
            }
        }

        public override string Name
        {
            get { return "SimpleCell"; }
        }

        public override string ReportValue
        {
            get { return StringValue; }
        }

        /// <summary>
        /// Sets the field directly, so an incoming value neither raises OnValueChanged nor starts
        /// an immediate write.
        /// </summary>
        public override void UpdateValue(string stringValue) {
            _stringValue = stringValue;
            this.RaisePropertyChanged("StringValue");
        }

        protected override ResourceDictionary GetResourceDictionary()
        {
            return new SimpleCellEditorView();
        }
    }
}
