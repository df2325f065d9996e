/*
 * Edits a mask parameter whose data type is a union of enum fields, showing one checkable item per
 * field. UpdateValue builds the item list from the union's keys on its first call, then sets each
 * item's check state from the parameter's current value. When the user toggles an item or a
 * check-all command runs, ParseValue writes every item's state back into the value field by field
 * and reports the new string through OnValueChanged. ValueText and ValueTextFullInfo render the
 * value for display and reports, and are refreshed after each UpdateValue.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Plugins;
using ModuleConfigurator.XmlModuleConfigurationsProviderDataTypes.DataTypes;

namespace ModuleConfigurator.Plugins.MK32.MK32CellFaultMaskEditor
{
    /// <summary>
    /// Exported through MEF as an IPlugin, so it is found by whatever imports that contract.
    /// </summary>
    [Export(typeof(IPlugin))]
    public class MK32CellFaultMaskEditorViewModel : CellValueEditorBase
    {
        public MK32CellFaultMaskEditorViewModel()
        {
            // Closes whichever Popup is passed as the command parameter.
            ClosePopupCommand = new RelayCommand<System.Windows.Controls.Primitives.Popup>(p =>
                {
                    p.IsOpen = false;
                });
            // Items are set without the callback and ParseValue runs once afterwards, instead of
            // once per item through the IsChecked setter.
            CheckAllCommand = new RelayCommand(() =>
                {
                    Items.ForEach(x => x.UpdateCheckWithoutParse(true));
                    ParseValue();
                });
            UnCheckAllCommand = new RelayCommand(() =>
                {
                    Items.ForEach(x => x.UpdateCheckWithoutParse(false));
                    ParseValue();
                });
        }

        public System.Windows.Input.ICommand ClosePopupCommand { get; set; }
        public System.Windows.Input.ICommand CheckAllCommand { get; set; }
        public System.Windows.Input.ICommand UnCheckAllCommand { get; set; }
        public string ValueText
        {
            get
            {
                var sb = new StringBuilder(32);
                // There are three cases: no value gives placeholder text, zero gives an empty
                // string, and otherwise each field that converts to true is listed with its
                // formatted text. For example, if fields A and C are set, the result is "A; C; ".
                if (Parameter.CurrentValue == null)
                {
                    sb.Append("<нет значения>");
                }
                else if (System.Convert.ToInt64(Parameter.CurrentValue) == 0)
                {
                    sb.Append("");
                }
                else
                {
                    foreach (EnumDataType item in _unionDataType.Values)
                    {
                        object o = item.ExtractValue(Parameter.CurrentValue);
                        if(System.Convert.ToBoolean(o))
                            sb.AppendFormat("{0}; ",item.ConvertToString(o, Parameter.Format));
                    }
                }
                return sb.ToString();
            }
        }

        public string ValueTextFullInfo
        {
            get
            {
                var sb = new StringBuilder(32);
                if (Parameter.CurrentValue == null)
                {
                    sb.Append("<нет значения>");
                }
                else if (System.Convert.ToInt64(Parameter.CurrentValue) == 0)
                {
                    sb.Append("нет элементов");
                }
                else
                {
                    // Unlike ValueText, this reads the items' check states and key names rather
                    // than decoding the value, and puts each name on its own line.
                    foreach (var item in Items.Where(item => item.IsChecked))
                    {
                        sb.AppendFormat("{0}; ", item.Name);
                        sb.AppendLine();
                    }
                }
                return sb.ToString();
            }
        } 

        public List<Mk32CellFaultMaskItem> Items { get; private set; }

        /// <summary>
        /// Reports show the same short list as ValueText.
        /// </summary>
        public override string ReportValue
        {
            get { return ValueText; }
        }

        public override string Name
        {
            get { return "MK32CellFaultMask"; }
        }

        UnionDataType _unionDataType;
        public override void UpdateValue(string stringValue)
        {
            // The item list is created only on the first call. Later calls reuse it and only
            // refresh the check states.
            _unionDataType = Parameter.DataType as UnionDataType;
            if (Items == null)
            {
                Items = new List<Mk32CellFaultMaskItem>();
                if (_unionDataType != null)
                {
                    foreach (string item in _unionDataType.Keys)
                    {
                        Items.Add(new Mk32CellFaultMaskItem(ParseValue) { Name = item });
                    }
                }
            }

            // stringValue only decides between syncing and clearing. The states themselves are
            // read from Parameter.CurrentValue.
            if (!string.IsNullOrEmpty(stringValue))
            {
                int ind = 0;
                if (_unionDataType != null)
                {
                    // The n-th union value is paired with the n-th item, which was created from
                    // the n-th key.
                    foreach (EnumDataType item in _unionDataType.Values)
                    {
                        Items[ind].UpdateCheckWithoutParse(System.Convert.ToBoolean(item.ExtractValue(Parameter.CurrentValue)));
                        ind++;
                    }
                }
            }
            else
            {
                // A null or empty string unchecks every item.
                Items.ForEach(x => x.UpdateCheckWithoutParse(false));
            }

            RaisePropertyChanged("ValueText");
            RaisePropertyChanged("ValueTextFullInfo");
        }

        private void ParseValue()
        {
            object cv = Parameter.CurrentValue;
            int ind = 0;
            // Starts from the current value and sets each field in turn to 1 or 0, converted to
            // the union's base type. Each IntroduceValue call receives the value built so far.
            foreach (EnumDataType item in _unionDataType.Values)
            {
                cv = item.IntroduceValue(Items[ind].IsChecked ? System.Convert.ChangeType(1, _unionDataType.GetBaseType()) : System.Convert.ChangeType(0, _unionDataType.GetBaseType()), cv);
                ind++;
            }
            // Reports the combined value as a string to the base class.
            OnValueChanged(cv.ToString());
        }

        protected override System.Windows.ResourceDictionary GetResourceDictionary()
        {
            // A new view instance is created on every call.
            return new MK32CellFaultMaskEditorView();
        }
    }
}
