/*
 * Compares two firmware versions of one module layout and exposes the result to a panel. The
 * constructor sorts the layout's versions, picks the two highest as old and new, and runs a first
 * comparison. Setting either selected version reruns Compare while both are non-null, which
 * replaces CompareResult and raises change notifications for the result and the five visibility
 * flags. ShowParameterCommand switches the layout view model to the version holding the chosen
 * parameter and then highlights that parameter's view model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.ConfigurationFirmwareVersionsComparer;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.ViewModel
{
    public class ConfigurationFirmwareVersionsComparerViewModel : ViewModelBase
	{
		private readonly IModuleLayout configuration;
		private readonly FirmwareVersionsComparer firmwareVersionsComparer;
		private bool isOpen;
		private IVersion selectedNewVersion;
		private IVersion selectedOldVersion;

		public ConfigurationFirmwareVersionsComparerViewModel(ModuleLayoutViewModel _model, IModuleLayout _configuration)
		{
			configuration = _configuration;
			firmwareVersionsComparer = new FirmwareVersionsComparer();
			firmwareVersionsComparer.SetConfiguration(_configuration);

			ShowParameterCommand = new RelayCommand<IParameter>(p =>
			{
				// The match is by reference, since == on an interface compares references; a
				// parameter that is not among NewParameters gets the old version shown.
				_model.SelectedFirmWareVersion = CompareResult.NewParameters.Find(x => x == p) == null ? SelectedOldVersion : SelectedNewVersion;
				_model.ParameterGroupViewModel.GetAllParameterViewModels(false).Find(x => x.Parameter == p).ShowAccent();
			});
			ShowParameterGroupCommand = new RelayCommand<IParameterGroup>(g =>
			{
			});
			Close = new RelayCommand(() => IsOpen = false);

			var allFirmwareVersions = _configuration.FirmwareVersions.ToList();
			// Sorts ascending by Version, so the last two entries are the newest pair; with
			// v1<v2<v3, old becomes v2 and new becomes v3.
			allFirmwareVersions.Sort((x1, x2) => x1.Version.CompareTo(x2.Version));
			// Needs at least two firmware versions, or the index falls below zero.
			selectedOldVersion = allFirmwareVersions[allFirmwareVersions.Count - 2];
			selectedNewVersion = allFirmwareVersions[allFirmwareVersions.Count - 1];

			// The fields were set directly, skipping the setters that normally trigger Compare, so
			// the first result is built here.
			Compare();
		}

		public bool IsOpen
		{
			get { return isOpen; }
			set
			{
				isOpen = value;
				RaisePropertyChanged("IsOpen");
			}
		}
		/// <summary>
		/// Both dropdown sources are the same unsorted collection, so either side can pick any
		/// version.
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
					Compare();
				RaisePropertyChanged("NewVersionsSource");
			}
		}
		public IVersion SelectedNewVersion
		{
			get { return selectedNewVersion; }
			set
			{
				selectedNewVersion = value;
				if (selectedNewVersion != null && selectedOldVersion != null)
					Compare();
			}
		}
		public Visibility NewCommandsVisibility
		{
			get
			{
				// Collapsed until a result exists, and also when its list is empty.
				if (CompareResult == null)
					return Visibility.Collapsed;

				return CompareResult.NewCommands.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		public Visibility OldCommandsVisibility
		{
			get
			{
				if (CompareResult == null)
					return Visibility.Collapsed;

				return CompareResult.OldCommands.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		public Visibility NewParametersVisibility
		{
			get
			{
				if (CompareResult == null)
					return Visibility.Collapsed;

				return CompareResult.NewParameters.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		public Visibility OldParametersVisibility
		{
			get
			{
				if (CompareResult == null)
					return Visibility.Collapsed;

				return CompareResult.OldParameters.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		public Visibility ChangedParametersVisibility
		{
			get
			{
				if (CompareResult == null)
					return Visibility.Collapsed;

				return CompareResult.ChangedParameters.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public ICommand ShowParameterCommand { get; set; }
		public ICommand ShowParameterGroupCommand { get; set; }
		public ICommand Close { get; set; }
		public FirmwareVersionsCompareResult CompareResult { get; private set; }

		/// <summary>
		/// Old is passed first, then new; the notifications that follow make the bindings re-read
		/// the result and every visibility flag.
		/// </summary>
		private void Compare()
		{
			CompareResult = firmwareVersionsComparer.Compare(SelectedOldVersion, SelectedNewVersion);
			RaisePropertyChanged("CompareResult");
			RaisePropertyChanged("ChangedParametersVisibility");
			RaisePropertyChanged("NewCommandsVisibility");
			RaisePropertyChanged("NewParametersVisibility");
			RaisePropertyChanged("OldCommandsVisibility");
			RaisePropertyChanged("OldParametersVisibility");
		}
	}
}
