/*
 * Runs a module scan from the UI and lists the modules it finds. StartCommand clears the list and
 * asks the scanner to begin, with ScanStateChanged as the callback. Each callback updates
 * Progress, adds the newest found module through the dispatcher, and shows any error. Once the
 * state leaves InProgress, the callback resets Progress to zero. Progress also acts as the run
 * flag: zero enables Start, and a positive value with a captured scanning state enables Stop.
 */
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.ModuleScanner;
using ModuleConfigurator.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;

namespace ModuleConfigurator.ViewModel
{
	public class ScannerViewModel : ViewModelBase
	{
		public ScannerViewModel(IModuleScanner scanner,
			Action<IModuleLayoutInfo, ICommunicationInfo> openConfig,
			IModuleLayoutsProvider configurationsProvider)
		{
			AvailableModules = new ObservableCollection<FoundModuleInfoViewModel>();
			this.scanner = scanner;
			this.openConfig = openConfig;
			this.configurationsProvider = configurationsProvider;
			Progress = 0;

			StartCommand = new RelayCommand(() =>
			{
				AvailableModules.Clear();
				lastFoundModulesCount = 0;
				this.scanner.BeginScan(ScanStateChanged);
			},
			() => Math.Abs(Progress) < double.Epsilon);

			StopCommand = new RelayCommand(() =>
			{
				scanningState.Cancel();
			},
			() => Progress > 0 && scanningState != null);
		}

		
		public Visibility EmptyListVisibility
		{
			get
			{
				return AvailableModules.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
			}
		}
		public string Name
		{
			get
			{
				return scanner.Name;
			}
		}
		public ObservableCollection<FoundModuleInfoViewModel> AvailableModules { get; set; }
		public ICommand StartCommand { get; }
		public ICommand StopCommand { get; }
		public Visual ScanSettingsWidget
		{
			get
			{
				return scanner.ScanSettingsWidget;
			}
		}
		public double Progress
		{
			get
			{
				return progress;
			}
			set
			{
				progress = value;
				// Values above 100 also hide the progress bar, as do zero and negative values.
				ProgressVisibility = progress > 0 && progress <= 100 ? Visibility.Visible : Visibility.Collapsed;
				RaisePropertyChanged("Progress");
				RaisePropertyChanged("ProgressVisibility");

				if (progress <= 0)
				{
					scanningState = null;

					// Queued on the UI dispatcher so that Start and Stop re-check whether they can
					// run now that the scan has ended.
					Locator.VisualController.Dispatcher.BeginInvoke(new Action(
						CommandManager.InvalidateRequerySuggested));
				}
			}
		}

		public Visibility ProgressVisibility
		{
			get; private set;
		}

		public bool FormIsOpen
		{
			get
			{
				return formIsOpen;
			}
			set
			{
				formIsOpen = value;
				RaisePropertyChanged("FormIsOpen");
			}
		}
		private void ScanStateChanged(ScanningState state)
		{
			// The first callback of a run hands over the state object that Stop later cancels.
			if (scanningState == null)
			{
				scanningState = state;
				Locator.VisualController.Dispatcher.BeginInvoke(new Action(
					CommandManager.InvalidateRequerySuggested));
			}

			Progress = state.Progress;
			// Only the last result is added per callback: if the count jumps from 2 to 4 in one
			// call, only the fourth result is added and lastFoundModulesCount becomes 4.
			if (lastFoundModulesCount < state.FoundModules.Count)
			{
				lastFoundModulesCount = state.FoundModules.Count;
				ScanResult found = state.FoundModules.LastOrDefault();
				if (found != null)
				{
					Locator.VisualController.Dispatcher.BeginInvoke(new Action(() =>
					{
						AvailableModules.Add(new FoundModuleInfoViewModel(found, openConfig, configurationsProvider));
						RaisePropertyChanged("EmptyListVisibility");
					}));
				}
			}
			// raise error
			if (state.State == EScanState.Error)
			{
				Locator.VisualController.ShowInfoMessage(new InfoMessageData(state.ErrorMessage, EInfoMessageType.Error));
			}

			// Any state other than InProgress, Error included, ends the run, and setting Progress
			// to 0 clears scanningState.
			if (state.State != EScanState.InProgress)
			{
				// scanning is complete
				Progress = 0;
			}
		}

		private readonly IModuleLayoutsProvider configurationsProvider;
		private readonly Action<IModuleLayoutInfo, ICommunicationInfo> openConfig;
		private readonly IModuleScanner scanner;
		private bool formIsOpen;
		/// <summary>
		/// Number of results already seen in this run; Start resets it to zero.
		/// </summary>
		private int lastFoundModulesCount;
		private double progress;
		private ScanningState scanningState;
	}
}
