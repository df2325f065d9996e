using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.XmlModuleConfigurationsProvider;

namespace ModuleConfigurator.ViewModel
{
    /// <summary>
    /// One parameter of the analysis: its address, data type and bit window as the user sets them,
    /// the samples read so far and their statistics.
    /// </summary>
    public class AnalyzeParameterViewModel : ViewModelBase
    {
        public AnalyzeParameterViewModel(ParameterAnalysisViewModel analysisViewModel, int address, bool useHex, EBaseType baseType)
        {
            ParameterAddress = XmlConfigurationParser.GetAddressAsString(address, useHex);
            SelectedParameterDataType = ParameterDataTypeSource.FirstOrDefault(x => x.Item2 == baseType) ?? ParameterDataTypeSource.First();
            Samples = new ObservableCollection<SampleViewModel>();
            RemoveCommand = new RelayCommand(() => analysisViewModel.Parameters.Remove(this));
        }

        public string ParameterAddress { get; set; }

        public string BitOffset { get; set; }

        public string BitLength { get; set; }

        public IEnumerable<Tuple<string, EBaseType>> ParameterDataTypeSource => ModuleDebuggerConstants.DataTypeSource;

        public Tuple<string, EBaseType> SelectedParameterDataType { get; set; }

        /// <summary>
        /// Set by the analysis when a run starts, from the type and bit window chosen.
        /// </summary>
        public IDataType DataType { get; set; }

        public IRegister Register { get; set; }

        public ObservableCollection<SampleViewModel> Samples { get; }

        public double? MinValue { get; private set; }

        public double? MaxValue { get; private set; }

        public double? AverageValue { get; private set; }

        public ICommand RemoveCommand { get; }

        /// <summary>
        /// Adds the register's value, as just read, as the next sample.
        /// </summary>
        public void FillValueToSamples()
        {
            Samples.Add(new SampleViewModel
            {
                Number = Samples.Count + 1,
                Value = Convert.ToDouble(DataType.FetchValue(Register.Content, 0)),
                DateTime = DateTime.Now
            });
        }

        public void CalcResult()
        {
            if (Samples.Count > 0)
            {
                MinValue = Samples.Min(x => x.Value);
                MaxValue = Samples.Max(x => x.Value);
                AverageValue = Samples.Average(x => x.Value);
            }
            RaisePropertyChanged("MinValue");
            RaisePropertyChanged("MaxValue");
            RaisePropertyChanged("AverageValue");
        }
    }
}
