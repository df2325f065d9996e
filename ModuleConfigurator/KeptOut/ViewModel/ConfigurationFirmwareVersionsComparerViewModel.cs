/*
 * Compares two firmware versions of one module layout and shows what was added, removed or changed
 * between them. The constructor gives a FirmwareVersionsComparer the layout, preselects the two
 * highest versions and runs a first comparison. Setting either selected version reruns Compare
 * when both are non-null. Compare replaces CompareResult and raises change notifications for it
 * and for the five visibility properties. ShowParameterCommand switches the owning layout view
 * model to the version that holds a chosen parameter and then highlights that parameter.
 */
namespace ModuleConfigurator.ViewModel
{
    #region

    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Common.MVVM;
    using ConfigurationFirmwareVersionsComparer;
    using Interfaces.Configurations;

    #endregion

    public class ConfigurationFirmwareVersionsComparerViewModel : ViewModelBase
    {
        private readonly IModuleLayout configuration;
        private readonly FirmwareVersionsComparer firmwareVersionsComparer;

        private bool isOpen;
        private IVersion selectedNewVersion;
        private IVersion selectedOldVersion;

        public ConfigurationFirmwareVersionsComparerViewModel(ModuleLayoutViewModel model, IModuleLayout configuration)
        {
            this.configuration = configuration;
            firmwareVersionsComparer = new FirmwareVersionsComparer();
            // The comparer must know the layout before the Compare call at the end of this
            // constructor.
            firmwareVersionsComparer.SetConfiguration(configuration);

            ShowParameterCommand = new RelayCommand<IParameter>(p =>
            {
                // The match uses ==, so it compares references to the entries in NewParameters. A
                // parameter found there is shown in the new version. Any other parameter, old or
                // changed, is shown in the old version.
                if (CompareResult.NewParameters.Find(x => x == p) != null)
                {
                    model.SelectedFirmWareVersion = SelectedNewVersion;
                }
                else
                {
                    model.SelectedFirmWareVersion = SelectedOldVersion;
                }

                // Searches every parameter view model of the layout, with false passed to
                // GetAllParameterViewModels, for the one wrapping this parameter.
                model.ParameterGroupViewModel.GetAllParameterViewModels(false).Find(x => x.Parameter == p).ShowAccent();
            });
            ShowParameterGroupCommand = new RelayCommand<IParameterGroup>(g => { });
            Close = new RelayCommand(() => IsOpen = false);

            var firmwareVersions = configuration.FirmwareVersions.ToList();
            // Sorts a copy in ascending order by Version. For example, versions 1, 3, 2 become 1,
            // 2, 3, which preselects old = 2 and new = 3.
            firmwareVersions.Sort((x1, x2) => x1.Version.CompareTo(x2.Version));
            // Needs at least two firmware versions, or the index is out of range. The code writes
            // the backing fields directly, so the setters do not run Compare here and Compare runs
            // only once, below.
            selectedOldVersion = firmwareVersions[firmwareVersions.Count - 2];
            selectedNewVersion = firmwareVersions[firmwareVersions.Count - 1];

            Compare();
        }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                RaisePropertyChanged(nameof(IsOpen));
            }
        }

        /// <summary>
        /// Both sources return the layout's versions in their own order, not the sorted copy.
        /// </summary>
        public IEnumerable<IVersion> OldVersionsSource => configuration.FirmwareVersions;

        public IEnumerable<IVersion> NewVersionsSource => configuration.FirmwareVersions;

        public IVersion SelectedOldVersion
        {
            get { return selectedOldVersion; }
            set
            {
                selectedOldVersion = value;
                if (selectedNewVersion != null && selectedOldVersion != null)
                {
                    Compare();
                }

                // After the old version changes, this notifies the view that NewVersionsSource
                // changed, so the view reads the new-version list again.
                RaisePropertyChanged(nameof(NewVersionsSource));
            }
        }

        public IVersion SelectedNewVersion
        {
            get { return selectedNewVersion; }
            set
            {
                selectedNewVersion = value;
                if (selectedNewVersion != null && selectedOldVersion != null)
                {
                    Compare();
                }
            }
        }

        /// <summary>
        /// Each of the five visibility properties collapses its section while there is no result or
        /// its list is empty, and shows it once the list has at least one entry.
        /// </summary>
        public Visibility NewCommandsVisibility
        {
            get
            {
                if (CompareResult == null)
                {
                    return Visibility.Collapsed;
                }

                return CompareResult.NewCommands.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility OldCommandsVisibility
        {
            get
            {
                if (CompareResult == null)
                {
                    return Visibility.Collapsed;
                }

                return CompareResult.OldCommands.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility NewParametersVisibility
        {
            get
            {
                if (CompareResult == null)
                {
                    return Visibility.Collapsed;
                }

                return CompareResult.NewParameters.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility OldParametersVisibility
        {
            get
            {
                if (CompareResult == null)
                {
                    return Visibility.Collapsed;
                }

                return CompareResult.OldParameters.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility ChangedParametersVisibility
        {
            get
            {
                if (CompareResult == null)
                {
                    return Visibility.Collapsed;
                }

                return CompareResult.ChangedParameters.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public ICommand ShowParameterCommand { get; set; }
        public ICommand ShowParameterGroupCommand { get; set; }
        public ICommand Close { get; set; }
        /// <summary>
        /// Only Compare assigns this property. It holds the result for the current pair of selected
        /// versions.
        /// </summary>
        public FirmwareVersionsCompareResult CompareResult { get; private set; }

        private void Compare()
        {
            // The old version goes first and the new version second. Swapping them would show each
            // added item as removed and each removed item as added.
            CompareResult = firmwareVersionsComparer.Compare(SelectedOldVersion, SelectedNewVersion);
            RaisePropertyChanged(nameof(CompareResult));
            RaisePropertyChanged(nameof(ChangedParametersVisibility));
            RaisePropertyChanged(nameof(NewCommandsVisibility));
            RaisePropertyChanged(nameof(NewParametersVisibility));
            RaisePropertyChanged(nameof(OldCommandsVisibility));
            RaisePropertyChanged(nameof(OldParametersVisibility));
        }
    }
}
