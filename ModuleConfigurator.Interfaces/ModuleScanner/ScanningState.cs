/*
 * Tracks the progress and outcome of a module scan and reports changes through a callback given at
 * construction. Setting Progress or State runs the callback at once on the setting thread, even if
 * the value is unchanged. ErrorMessage and FoundModules change without any notification. Cancel
 * only raises a flag for the scanning code to read. ScanResult describes one found module: how it
 * was reached and its possible layouts.
 */
using System;
using System.Collections.Generic;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Interfaces.ModuleScanner
{
	public class ScanningState
	{
		private readonly Action<ScanningState> stateChanged;

		public ScanningState(Action<ScanningState> _stateChanged)
		{
			stateChanged = _stateChanged;
			FoundModules = new List<ScanResult>();
		}

		public List<ScanResult> FoundModules { get; }
		
		private double progress;
		
		public double Progress
		{
			get { return progress; }
			set
			{
				progress = value;
				OnStateChanged();
			}
		}

		public string ErrorMessage { get; set; }
		
		public bool IsCancellationRequest { get; private set; }
		
		private EScanState state;
		public EScanState State
		{
			get { return state; }
			set
			{
				state = value;
				OnStateChanged();
			}
		}

		private void OnStateChanged()
		{
			stateChanged?.Invoke(this);
		}

		/// <summary>
		/// Once set, the flag cannot be cleared, because its setter is private and only this method
		/// sets it.
		/// </summary>
		public void Cancel() => IsCancellationRequest = true;
	}

	public class ScanResult
	{
		public ScanResult(IEnumerable<IModuleLayoutInfo> prospectiveLayouts, string additionalInfo, ICommunicationInfo communicationInfo)
		{
			ProspectiveLayouts = prospectiveLayouts;
			AdditionalInfo = additionalInfo;
			CommunicationInfo = communicationInfo;
		}

		public ICommunicationInfo CommunicationInfo { get; }

		public IEnumerable<IModuleLayoutInfo> ProspectiveLayouts { get; }

		public string AdditionalInfo { get; }
	}
}
