/*
 * Wraps a parameter group with a check state that raises change notification and starts checked.
 */
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.ViewModel
{
    public class ReportGroupItem : ViewModelBase
    {
        private bool isChecked;

        public ReportGroupItem(IParameterGroup group)
        {
            Group = group;
            isChecked = true;
        }

        public IParameterGroup Group { get; set; }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }
    }
}
