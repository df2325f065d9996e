using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Interfaces.Plugins
{
	///<summary>
	/// Базовый класс плагина для редактора для выбранного узла 
	/// настроек. Обязательное сойство - имя узла.
	///</summary>
	public abstract class NodeEditorBase : ViewModelBase, IPlugin
	{
		///<summary>
		/// Свойство для получения имени загруженного плагина.
		///</summary>
		public abstract String Name { get; }

		private Boolean? isLockedAlarmLogic;
		private ContentControl contentControl;

		///<summary>
		///Установить данные для плагина (ссылка на Host и список 
		///параметров)
		///</summary>
		public virtual void SetHost(IHostSupervisor host)
		{
			Host = host;
			// Handlers are attached on every call and never removed, so calling SetHost twice
			// doubles the notifications.
			host.Communicator.ConnectionChanged += (s, e) => ConnectionChanged(e.IsConnected);
			if (host.ModuleConfiguration.AlarmLogicParameter != null)
			{
				host.ModuleConfiguration.AlarmLogicParameter.ModuleValueOrCurrentValueChanged += (s, e) =>
				{
					if (e.IsModuleValueChanged)
					{
						// The stored state starts as null, so the first module value change always
						// notifies, and later ones only when the lock state differs.
						if (isLockedAlarmLogic != Host.ModuleConfiguration.IsLockedAlarmLogic)
							AlarmLogicChanged(host.ModuleConfiguration.IsLockedAlarmLogic);
						isLockedAlarmLogic = Host.ModuleConfiguration.IsLockedAlarmLogic;
					}
				};
			}
		}

		protected IHostSupervisor Host { get; set; }

		protected virtual void ConnectionChanged(Boolean isConnected)
		{

		}

		protected virtual void AlarmLogicChanged(Boolean? isLocked)
		{

		}

		public virtual void SetParameters(IEnumerable<IParameter> parameter)
		{
			// Copies the given sequence into a fresh list, so later changes to the source do not
			// reach the editor.
			Parameters = new List<IParameter>();
			Parameters.AddRange(parameter);
		}

		protected List<IParameter> Parameters { get; set; }

		public virtual Visual View
		{
			get
			{
				// Unlike the other plugin bases, the view is created once and cached, so focus and
				// state persist between reads.
				if (contentControl == null)
				{
					contentControl = new ContentControl() {Focusable = true, Content = this};
					// Derived editors are expected to override GetResourceDictionary, since the
					// base returns an empty dictionary.
					contentControl.Resources.MergedDictionaries.Add(GetResourceDictionary());
				}
				return contentControl;
			}
		}

		public virtual void Refresh() { }

		public virtual void RefreshRefreshingParameters()
		{
			// By default a refresh of the refreshing parameters triggers a full Refresh.
			Refresh();
		}

		protected virtual ResourceDictionary GetResourceDictionary()
		{
			// Merged dictionaries take no null, so an editor without resources gets an empty one.
			return new ResourceDictionary();
		}
	}
}
