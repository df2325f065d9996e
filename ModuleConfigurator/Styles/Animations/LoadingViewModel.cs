/*
 * Holds the brush for a loading animation's circle, starting as red, and notifies bindings when it
 * is replaced.
 */
using System.Windows.Media;
using ModuleConfigurator.Common.MVVM;

namespace ModuleConfigurator.Styles.Animations
{
    public class LoadingViewModel: ViewModelBase
    {
        public LoadingViewModel()
        {
            circleBrush = Brushes.Red;
        }

        private Brush circleBrush;
        public Brush CircleBrush
        {
            get { return circleBrush; }
            set
            {
                circleBrush = value;
                // Notification is raised on every assignment, even when the same brush is set
                // again.
                RaisePropertyChanged("CircleBrush");
            }
        }
    }
}
