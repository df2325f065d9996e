using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ModuleConfigurator.Common.MVVM
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for a named property.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Cleanup()
        {
        }
    }
}
