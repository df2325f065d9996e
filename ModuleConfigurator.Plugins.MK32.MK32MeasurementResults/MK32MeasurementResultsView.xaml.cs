/*
 * Displays measurement results and indicator states of an MK32 module in a WPF view. The view
 * model fills ParameterValueDict with one entry per displayed key at construction, and the XAML
 * view reaches those entries through its ViewModel property. Refresh copies current parameter
 * values into the dictionary, either as text or as indicator brushes. UpdateStaticValues loads
 * limits, output currents, address and speed, reading from the module only the parameters that
 * have no module value yet. The derived plugin differs only in its name and in which output
 * current parameters it loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.Windows.Media;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.Plugins;
using ModuleConfigurator.Common.Styles;
using ModuleConfigurator.Interfaces.Communicators;

namespace ModuleConfigurator.Plugins.MK32.MK32MeasurementResults
{
    /// <summary>
    /// Логика взаимодействия для MK32MeasurementResultsView.xaml
    /// </summary>
    public partial class MK32MeasurementResultsView : UserControl
    {
        public MK32MeasurementResultsView(MK32MeasurementResultsViewModel view_model)
        {
            // The get-only property raises no change notification, so it is assigned before
            // InitializeComponent builds the XAML.
            ViewModel = view_model;
            InitializeComponent();
        }

        public MK32MeasurementResultsViewModel ViewModel { get; }
    }

    [Export(typeof(IPlugin))]
    public class MK32MeasurementResultsViewModel : NodeEditorBase
    {
        /// <summary>
        /// Every key the update methods write to must be added here, because they set Value on
        /// existing entries through the indexer and never add entries themselves.
        /// </summary>
        public MK32MeasurementResultsViewModel()
        {
            ParameterValueDict = new ObservableDictionary<string, object>();
            // Each pass covers one channel. i and j run from 0x08 to 0x0B and k runs from 4 to 7,
            // alongside channel_numb from 1 to 4. With {i:X}, the channel 3 pass has i = 0x0A and
            // builds "ConstValueMin0A18", the same string UpdateStaticValues builds for
            // addressHighByte 0x0A.
            for (int i = ( 0x08 ), j = ( 0x08 ), k = 4, channel_numb = 1; channel_numb <= 4; channel_numb++, k++, i++, j++)
            {
                ParameterValueDict.Add($"Channel{channel_numb}_OffMode", new DictValue<object>());
                ParameterValueDict.Add($"Channel{channel_numb}_ErrorSenseHigh", new DictValue<object>());
                ParameterValueDict.Add($"Channel{channel_numb}_ErrorSenseLow", new DictValue<object>());
                ParameterValueDict.Add($"Channel{channel_numb}_Current", new DictValue<object>());
                ParameterValueDict.Add($"Channel{channel_numb}_MainValue", new DictValue<object>());
                ParameterValueDict.Add($"Channel{channel_numb}_ConstantADC", new DictValue<object>());
                ParameterValueDict.Add($"Channel{channel_numb}_PluginVariableRms", new DictValue<object>());
                ParameterValueDict.Add($"Channel{channel_numb}_PluginVariableVpp", new DictValue<object>());

                // These keys must equal what GetTagAndAddressStringFromParameter returns for the
                // loaded parameters, since UpdateStaticValues writes through that string.
                ParameterValueDict.Add($"ConstValueMin0{i:X}18", new DictValue<object>());
                ParameterValueDict.Add($"ConstValueMax0{i:X}1C", new DictValue<object>());
                ParameterValueDict.Add($"VariableValueMax0{j:X}20", new DictValue<object>());
                // The base GetOutCurrentParams reads the first two keys; the 1.7 variant reads the
                // "OutCurrentMin0F14"-style ones, at odd k = 1, 3, 5, 7 for channels 1 to 4.
                ParameterValueDict.Add($"OutCurrentMin0{k}50", new DictValue<object>());
                ParameterValueDict.Add($"OutCurrentMax0{k}54", new DictValue<object>());
                ParameterValueDict.Add($"OutCurrentMin0F{2 * channel_numb - 1}4", new DictValue<object>());
                ParameterValueDict.Add($"OutCurrentMax0F{2 * channel_numb - 1}8", new DictValue<object>());

            }

            // Fourteen logic output keys, "Out_1" to "Out_14", are filled by UpdateLogicOutsValue.
            for (int out_number = 1; out_number <= 14; out_number++)
            {
                ParameterValueDict.Add($"Out_" + out_number, new DictValue<object>());
            }

            ParameterValueDict.Add($"WarState", new DictValue<object>());
            ParameterValueDict.Add($"Alarm", new DictValue<object>());

            // The keys end in "_00" to "_07", the same form _updateJumpLatch looks up.
            for (int jump = 0; jump <= 7; jump++)
            {
                ParameterValueDict.Add($"ControlJumpLatch_0" + jump, new DictValue<object>());
            }

            for (int jump = 0; jump <= 7; jump++)
            {
                ParameterValueDict.Add($"ControlJumpLatchActive_0" + jump, new DictValue<object>());
            }

            ParameterValueDict.Add($"RS485Off", new DictValue<object>());
            // The address and speed keys are filled by UpdateStaticValues, not by the per-refresh
            // methods.
            ParameterValueDict.Add($"Address1408", new DictValue<object>());
            ParameterValueDict.Add($"Speed140A", new DictValue<object>());

        }

        public ObservableDictionary<string, object> ParameterValueDict { get; }


        /// <summary>
        /// Считывает значения из модуля, которые не должны обновляться при каждом вызове Refresh
        /// </summary>
        private void UpdateStaticValues()
        {
            // Collects parameters in this order: three limit parameters for each address high byte
            // from 0x08 to 0x0B (12 in all), then the output current limits from
            // GetOutCurrentParams, then address and speed.
            List<IParameter> downloadingParameters = new List<IParameter>();

            string tag_address;
            for (int addressHighByte = 0x08; addressHighByte <= 0x0B; addressHighByte++)
            {
                tag_address = $"ConstValueMin0{addressHighByte:X}18";
                downloadingParameters.Add(Host.ModuleConfiguration.ParametersGroup.FindParameterByTagAndAddress(tag_address));

                tag_address = $"ConstValueMax0{addressHighByte:X}1C";
                downloadingParameters.Add(Host.ModuleConfiguration.ParametersGroup.FindParameterByTagAndAddress(tag_address));

                tag_address = $"VariableValueMax0{addressHighByte:X}20";
                downloadingParameters.Add(Host.ModuleConfiguration.ParametersGroup.FindParameterByTagAndAddress(tag_address));
            }


            downloadingParameters.AddRange(GetOutCurrentParams());


            tag_address = $"Address1408";
            downloadingParameters.Add(Host.ModuleConfiguration.ParametersGroup.FindParameterByTagAndAddress(tag_address));

            tag_address = $"Speed140A";
            downloadingParameters.Add(Host.ModuleConfiguration.ParametersGroup.FindParameterByTagAndAddress(tag_address));


            // Writes each parameter's text into its dictionary entry. When the dispatcher reports
            // a call off the UI thread, the writes are posted to it with BeginInvoke.
            Action updateStaticValuesInView = () =>
            {
                if (Host.VisualController.Dispatcher.IsInvokeRequired)
                    Host.VisualController.Dispatcher.BeginInvoke(new Action(
                    () => { foreach (var parameter in downloadingParameters) ParameterValueDict[parameter.GetTagAndAddressStringFromParameter()].Value = parameter.ToString(); }));
                else
                    foreach (var parameter in downloadingParameters) ParameterValueDict[parameter.GetTagAndAddressStringFromParameter()].Value = parameter.ToString();
            };


            if (Host.Communicator.IsConnected == true)
            {
                // Only parameters without a module value are requested, so values already read are
                // not read again on each Refresh. The view is still updated from all collected
                // parameters.
                List<IRegister> registers = downloadingParameters.FindAll(x => x.ModuleValue == null).Select(x => x.Register).ToList();

                Host.Communicator.BeginRead(registers, ECommunicatorRequestPriority.Low, (f) =>
                {
                    // The view is updated only when the read succeeds. In any other final
                    // state the static values stay as they were.
                    if (f.State == ECommunicatorRequestState.CompletedWithSuccess)
                        updateStaticValuesInView.Invoke();
                });
            }
            else
            {
                // With no connection nothing is read, and the view shows whatever values the
                // parameters currently hold.
                updateStaticValuesInView.Invoke();
            }
        }

        /// <summary>
        /// Список с выходными токами Min и Max для каждого выходного канала
        /// </summary>
        protected virtual List<IParameter> GetOutCurrentParams()
        {
            // For k = 4 to 7 the base layout builds the min and max keys of channel k-3. For
            // example, channel 1 uses "OutCurrentMin0450" and "OutCurrentMax0454".
            List<IParameter> downloadingParameters = new List<IParameter>();
            for (int k = 4; k <= 7; k++)
            {
                string tag_address = $"OutCurrentMin0{k}50";
                downloadingParameters.Add(Host.ModuleConfiguration.ParametersGroup.FindParameterByTagAndAddress(tag_address));

                tag_address = $"OutCurrentMax0{k}54";
                downloadingParameters.Add(Host.ModuleConfiguration.ParametersGroup.FindParameterByTagAndAddress(tag_address));
            }
            return downloadingParameters;
        }

        public void _updateMainValue()
        {
            // Each of the four MainValue parameters must exist in Parameters. The dictionary key
            // is taken from the found parameter's own Tag.
            for (int channelNumber = 1; channelNumber <= 4; channelNumber++)
            {
                IParameter mainValueParameter = Parameters.Find(x => x.Tag == $"Channel{channelNumber}_MainValue");
                ParameterValueDict[mainValueParameter.Tag].Value = mainValueParameter.ToString();
            }
        }
        /// <summary>
        /// Parses the value's text as a double and formats it by the given pattern. For example,
        /// 3.14159 gives "3.142" with "#.###", "3.14" with "##.##", "3.1" with "###.#" and "3" with
        /// "####". Null input, unparsable text or any other pattern yields null.
        /// </summary>
        public string _convertParamValue(object value, string formatMeasure)
        {
            if (value == null) return null;

            double parameterValue;
            bool converted = double.TryParse(value.ToString(), out parameterValue);

            if (!converted)
                return null;

            switch (formatMeasure)
            {
                case "#.###": return parameterValue.ToString("0.000");
                case "##.##": return parameterValue.ToString("#0.00");
                case "###.#": return parameterValue.ToString("##0.0");
                case "####": return parameterValue.ToString("###0");
            }
            return null;
        }
                    
        private void UpdateCurrentValues()
        {
            for (int currentNumber = 1; currentNumber <= 4; currentNumber++)
            {
                string tagCurrent = $"Channel{currentNumber}_Current";
                string tag_currentAboveCh = $"Channel{currentNumber}_ErrorSenseHigh";
                string tag_currentBelowCh = $"Channel{currentNumber}_ErrorSenseLow";


                // The parameter object itself is passed, so its ToString text is what gets parsed,
                // and the current is shown with two decimals.
                ParameterValueDict[tagCurrent].Value = _convertParamValue(
                    Parameters.Find(x => x.Tag == tagCurrent), "##.##");



                // The high and low sense-error indicators turn red on "1" and gray on "0". Both
                // parameters must exist, because ToString is called on the Find result directly.
                ParameterValueDict[tag_currentAboveCh].Value =
                   ConvertToBrush(Parameters.Find(x => x.Tag == tag_currentAboveCh).ToString(), Colors.Red);

                ParameterValueDict[tag_currentBelowCh].Value =
                    ConvertToBrush(Parameters.Find(x => x.Tag == tag_currentBelowCh).ToString(), Colors.Red);
            }
        }
        private void UpdateCommonChannelValues()
        {
            // Off-mode parameters are found by substring, so every matching tag must also be a
            // dictionary key. Their indicators are green when the value is "1".
            List<IParameter> offModeParameters = Parameters.FindAll(x => x.Tag.Contains("_OffMode"));

            foreach (var offModeParameter in offModeParameters)
            {
                ParameterValueDict[offModeParameter.Tag].Value = ConvertToBrush(offModeParameter.ToString(), Colors.Green);
            }

            // The null-conditional lets a missing RS485Off parameter pass null to ConvertToBrush,
            // which then returns the ghost white brush.
            ParameterValueDict[$"RS485Off"].Value = ConvertToBrush(Parameters
                .Find(x => x.Tag.Contains("RS485Off"))?.ToString(), Colors.Red);


            // These three measurements are shown as the parameter's unformatted text.
            List<IParameter> measureParameters = Parameters.FindAll(x => x.Tag.Contains("_ConstantADC") || x.Tag.Contains("_PluginVariableRms") || x.Tag.Contains("_PluginVariableVpp"));
            

            foreach (var parameter in measureParameters)
                ParameterValueDict[parameter.Tag].Value = parameter.ToString();

        }
        private void UpdateLogicOutsValue()
        {
            // The substring "Out_" matches the "Out_N" tags but not the "OutCurrent" ones, which
            // have no underscore after "Out".
            List<IParameter> LogicOutParameters = Parameters.FindAll(x => x.Tag.Contains("Out_"));

            foreach (var LogicOutParameter in LogicOutParameters)
            {
                ParameterValueDict[LogicOutParameter.Tag].Value =  ConvertToBrush(LogicOutParameter.ToString(), Colors.Red);
            }

            string war_state = "WarState";
            string alarm = "Alarm";
            // The warning indicator uses orange and the alarm uses red. Both parameters must
            // exist, because ToString is called on the Find result directly.
            ParameterValueDict[war_state].Value = ConvertToBrush(Parameters.Find(x => x.Tag.Contains(war_state)).ToString(), Colors.Orange);
            ParameterValueDict[alarm].Value = ConvertToBrush(Parameters.Find(x => x.Tag.Contains(alarm)).ToString(), Colors.Red);
        }
        /// <summary>
        /// Maps a parameter's text to an indicator brush. "0" gives gray, "1" gives the radial
        /// brush of the requested color, and anything else, null included, gives ghost white. Only
        /// red, green and orange are handled for "1"; any other color leaves the result null.
        /// Invoke blocks until the brush is built on the UI thread, so callers on any thread get
        /// the brush back.
        /// </summary>
        private Brush ConvertToBrush(string boolOrNullValue, Color color)
        {
            Brush brush = null;
            Host.VisualController.Dispatcher.Invoke(new Action(() =>
            {
                switch (boolOrNullValue)
                {
                    case "0":
                        brush = IndicatorBrushes.GetGrayRadialBrush();
                        break;
                    case "1":
                        if (color == Colors.Red)
                            brush = IndicatorBrushes.GetRedRadialBrush();
                        else if (color == Colors.Green)
                            brush = IndicatorBrushes.GetGreenRadialBrush();
                        else if (color == Colors.Orange)
                            brush = IndicatorBrushes.GetOrangeRadialBrush();
                        break;
                    default: brush = IndicatorBrushes.GetGhostWhiteRadialBrush(); break;
                }
            }));
            return brush;
        }
        /// <summary>
        /// This name distinguishes the plugin from the derived one, which is named
        /// "MK32Browser_Gte1.7".
        /// </summary>
        public override string Name
        {
            get { return "MK32Browser"; }
        }

        public override void SetHost(IHostSupervisor host)
        {
            base.SetHost(host);

            // On connect, only the static values are loaded. On disconnect, the current values of
            // refreshing parameters are cleared and Refresh redraws the view from the cleared
            // values.
            Host.Communicator.ConnectionChanged += (s, e) =>
            {
                if (e.IsConnected)
                {
                    UpdateStaticValues();
                }
                else
                {
                    List<IParameter> refreshingParameters = Parameters.FindAll(x => x.IsRefreshing);
                    refreshingParameters.ForEach(x => x.CurrentValue = null);
                    Refresh();
                }
            };
        }

        public override Visual View
        {
            // Each access creates a new view bound to this same view model.
            get { return new MK32MeasurementResultsView(this); }
        }

        public override void Refresh()
        {
            // Static values come first. The other steps only copy values already held in
            // Parameters into the dictionary and read nothing from the module.
            UpdateStaticValues();
            UpdateLogicOutsValue();
            UpdateCommonChannelValues();
            _updateMainValue();
            UpdateCurrentValues();

            _updateJumpLatch();
        }

        private void _updateJumpLatch()
        {
            // Covers the latch and latch-active indicators for jumps 00 to 07, which turn red when
            // set.
            for (int jumpNumber = 0; jumpNumber <= 7; jumpNumber++)
            {
                IParameter latchParameter = Parameters.Find(x => x.Tag == $"ControlJumpLatch_0{jumpNumber}");
                ParameterValueDict[latchParameter.Tag].Value = ConvertToBrush(latchParameter.ToString(), Colors.Red);

                IParameter latchActiveParameter = Parameters.Find(x => x.Tag == $"ControlJumpLatchActive_0{jumpNumber}");
                ParameterValueDict[latchActiveParameter.Tag].Value = ConvertToBrush(latchActiveParameter.ToString(), Colors.Red);
            }
        }

    }

    [Export(typeof(IPlugin))]
    public class MK32V170MeasurementResultsViewModel : MK32MeasurementResultsViewModel
    {
        /// <summary>
        /// This override changes only the plugin name; all display logic is inherited.
        /// </summary>
        public override string Name
        {
            get { return "MK32Browser_Gte1.7"; }
        }

        /// <summary>
        /// Список с выходными токами Min и Max для каждого выходного канала
        /// </summary>
        protected override List<IParameter> GetOutCurrentParams()
        {
            List<IParameter> downloadingParameters = new List<IParameter>();
            // k takes the values 1, 3, 5 and 7, so channel n uses "OutCurrentMin0F{2n-1}4" and
            // "OutCurrentMax0F{2n-1}8". For example, channel 3 uses "OutCurrentMax0F58".
            for (int k = 1; k <= 7; k += 2)
            {
                string tag_address = $"OutCurrentMin0F{k}4";
                downloadingParameters.Add(Host.ModuleConfiguration.ParametersGroup.FindParameterByTagAndAddress(tag_address));

                tag_address = $"OutCurrentMax0F{k}8";
                downloadingParameters.Add(Host.ModuleConfiguration.ParametersGroup.FindParameterByTagAndAddress(tag_address));
            }
            return downloadingParameters;
        }

    }
}
