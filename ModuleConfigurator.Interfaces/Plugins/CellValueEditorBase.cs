using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Interfaces.Plugins
{
	public abstract class CellValueEditorBase : ViewModelBase, IPlugin
	{
		public abstract String Name { get; }

		protected IParameter Parameter { get; private set; }

		protected IHostSupervisor HostSupervisor { get; private set; }

		protected virtual ResourceDictionary GetResourceDictionary()
		{
			// Merged dictionaries take no null, so an editor without resources gets an empty one.
			return new ResourceDictionary();
		}

		public void SetParameter(IParameter parameter)
		{
			Parameter = parameter;
		}

		/// <summary>
		/// Throws if SetParameter was never called.
		/// </summary>
		public virtual String ReportValue => Parameter.ToString();

		public abstract void UpdateValue(String stringValue);

		public virtual Visual View
		{
			get
			{
				// A new ContentControl is built on each access, so every read gives a separate
				// visual.
				var cc = new ContentControl { Focusable = false, Content = this };
				// The base GetResourceDictionary returns an empty dictionary, so derived editors
				// must override it to supply their templates.
				cc.Resources.MergedDictionaries.Add(GetResourceDictionary());
				return cc;
			}
		}

		public event EventHandler<CellValueEditorValueChangedEventArgs> ValueChanged;

		public virtual void SetHost(IHostSupervisor hostSupervisor)
		{
			HostSupervisor = hostSupervisor;
		}

		protected void OnValueChanged(String stringValue)
		{
			ValueChanged?.Invoke(this, new CellValueEditorValueChangedEventArgs(stringValue));
		}
	}
}
