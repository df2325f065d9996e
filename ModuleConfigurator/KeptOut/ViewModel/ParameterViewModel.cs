/*
 * Wraps one configuration parameter for display and editing. It keeps the parameter's current
 * value in step with the module value, and it exposes formatted text for the name, address, bit
 * layout and tooltips. It creates a cell editor plugin on first use, and edits made in that editor
 * are parsed back through the parameter's data type. Each user-driven change goes as a
 * ParameterUndoCommand to the action given at construction. A change of the module value refreshes
 * the editor and recomputes whether the configured value differs from the module value. Group
 * selection, search highlighting and the group's summary flags are pushed to the owning group view
 * model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.DefaultPlugins;
using ModuleConfigurator.Helpers;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.Plugins;
using ModuleConfigurator.Properties;

namespace ModuleConfigurator.ViewModel
{
	public class ParameterViewModel : ViewModelBase
	{
		/// <summary>
		/// Receives every undo step this view model creates; the owner decides where the steps are
		/// kept.
		/// </summary>
		readonly Action<ISimpleCommand> addCommandAction;
		readonly ModuleLayoutViewModel configurationViewModel;
		bool accent;
		bool isFoundTextMatched;
		public EventHandler ShowAccentEvent;
		CellValueEditorBase valueEditor;
		bool valueIsNotValid;

		public ParameterViewModel(IParameter parameter, Action<ISimpleCommand> addCommandAction,
			DefaultNodeEditorViewModel groupViewModel, ModuleLayoutViewModel configurationViewModel)
		{
			this.Parameter = parameter;
			// When the module value changes, it replaces the current value only if there is none
			// yet or the register is read-only, so a pending edit on a writable register survives
			// a fresh read. The mismatch flag is recomputed on every notification, not only on
			// module changes, and no undo step is recorded here.
			parameter.ModuleValueOrCurrentValueChanged += (s, e) =>
			{
				if (e.IsModuleValueChanged)
				{
					if (this.Parameter.CurrentValue == null || this.Parameter.Register.AccessMode == ERegisterAccessMode.ReadOnly)
					{
						this.Parameter.CurrentValue = this.Parameter.ModuleValue;
					}

					this.UpdateValueEditor();
				}
				this.CompareModuleValueWithCurrentValue();
			};
			this.addCommandAction = addCommandAction;
			this.configurationViewModel = configurationViewModel;
			this.GroupViewModel = groupViewModel;
			this.ClearValueCommand = new RelayCommand(this.ResetToNullValue);
		}

		/// <summary>
		/// Only users with the ModuleDebugger right get the text box with a tip;
		/// TextBoxWithoutTipVisibility is its exact complement, so exactly one of the two is
		/// visible.
		/// </summary>
		public Visibility TextBoxWithTipVisibility => Locator.UserRights.Contains(EUserRight.ModuleDebugger) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility TextBoxWithoutTipVisibility => this.TextBoxWithTipVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
		public DefaultNodeEditorViewModel GroupViewModel { get; }
		public IParameter Parameter { get; }

		public string BitOffset
		{
			get
			{
				// BitOffset and BitLength show "-" unless the data type is an enum data type with
				// that value set.
				var data = Parameter.DataType as XmlModuleConfigurationsProviderDataTypes.DataTypes.EnumDataType;	
				if (data != null)
				{
					return data.BitOffset.HasValue ? data.BitOffset.Value.ToString() : "-";
				}
				return "-";
			}
		}

		public string BitLength
		{
			get
			{
				var data = Parameter.DataType as XmlModuleConfigurationsProviderDataTypes.DataTypes.EnumDataType;
				if (data != null)
				{
					return data.BitLength.HasValue ? data.BitLength.Value.ToString() : "-";
				}
				return "-";
			}
		}

		#region Properties

		public bool IsFoundTextMatched
		{
			get
			{
				return this.isFoundTextMatched;
			}
			// Only a match propagates: setting true marks the group and expands its parents, while
			// setting false leaves the group's flag unchanged.
			set
			{
				this.isFoundTextMatched = value;
				this.RaisePropertyChanged("IsFoundTextMatched");
				if (this.isFoundTextMatched)
				{
					this.GroupViewModel.IsContainsParametersWithFoundTextMatched = true;
					this.GroupViewModel.ExpandAllParentGroups(this.GroupViewModel, true);
				}
			}
		}

		public string Name
		{
			get
			{
				// With the unit "rpm", a parameter named "Speed" is shown as "Speed, rpm"; without
				// a format or unit, only the name is shown.
				if (this.Parameter.Format != null && !string.IsNullOrEmpty(this.Parameter.Format.UnitMeasure))
				{
					return this.Parameter.Name + ", " + this.Parameter.Format.UnitMeasure;
				}
				return this.Parameter.Name;
			}
		}

		/// <summary>
		/// Hex with at least four digits, so address 26 becomes "0x001A".
		/// </summary>
		public string Address => $"0x{this.Parameter.Register.Address:X4}";

		/// <summary> Видимость рамки для отключенных параметров. </summary>
		public Visibility DisableValueEditorBorderVisibility => this.IsEnabledValueEditor ? Visibility.Collapsed : Visibility.Visible;

		/// <summary> Вовзращает true, если редактор значения параметра доступен для использования иначе false. </summary>
		public bool IsEnabledValueEditor => (!this.Parameter.IsPrivateWriteAccess || Locator.UserRights.Contains(EUserRight.PrivateWriteAccessParametersWriteToModule)) &&
											this.Parameter.Register.AccessMode != ERegisterAccessMode.ReadOnly;

		public bool Accent
		{
			get
			{
				return this.accent;
			}
			set
			{
				this.accent = value;
				this.RaisePropertyChanged("Accent");
			}
		}

		/// <summary> Подсказка кнопки сброса значения.</summary>
		public string ResetBtnToolTip => string.Format(Resources.ResetValue, Environment.NewLine);

		/// <summary> Вернёт true, если значения параметров конфигурации и модуля не равны иначе false. </summary>
		public bool CurrentValueIsNotEqualModuleValue { get; private set; }
		public ICommand ClearValueCommand { get; }

		#region Getters

		/// <summary>
		/// Reading this property creates the editor on first access, so any binding or ReportValue
		/// read triggers the plugin lookup.
		/// </summary>
		public CellValueEditorBase ValueEditor
		{
			get
			{
				this.LoadValueEditor();
				return this.valueEditor;
			}
		}

		public bool ValueIsNotValid
		{
			get
			{
				return this.valueIsNotValid;
			}
			set
			{
				this.valueIsNotValid = value;
				this.RaisePropertyChanged("ValueIsNotValid");
			}
		}

		public string GroupName => this.Parameter.SeparatorGroupName;
		public bool ToolTipDescriptionEnabled => !String.IsNullOrEmpty(this.Parameter.Description);
		public string ToolTipDescription => String.IsNullOrEmpty(this.Parameter.Description) ? "-" : this.Parameter.Description;
		public string ToolTipCurrentValue => this.Parameter.CurrentValue == null ? "null" : this.Parameter.CurrentValue.ToString();
		public string ToolTipModuleValue => this.Parameter.ModuleValue == null ? "null" : this.Parameter.ModuleValue.ToString();

		public string ReportValue
		{
			get
			{
				// Goes through ValueEditor, which creates the editor if it is missing, so the
				// editor's report text is used once the editor can be loaded.
				if (this.ValueEditor != null)
				{
					return this.ValueEditor.ReportValue;
				}
				return this.Parameter.CurrentValue == null ? "null" : this.Parameter.CurrentValue.ToString();
			}
		}

		public string ToolTipAddress => this.Parameter.Register.Address.ToString("X4");
		public string ToolTipIsRefreshing => this.Parameter.IsRefreshing ? "Да" : "Нет";

		#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Records an undo step and clears the value only when there is a value; on a null value it
		/// does nothing.
		/// </summary>
		public void ResetToNullValue()
		{
			if (this.Parameter.CurrentValue != null)
			{
				this.addCommandAction(new ParameterUndoCommand(this, this.Parameter.CurrentValue, null));
				this.Parameter.CurrentValue = null;
				this.UpdateValueEditor();
			}
		}

		public void SetDefaultValue()
		{
			// The default value is sized by the register's content length, and the undo step is
			// recorded even when the value already equals the default.
			var defaultValue = this.Parameter.DataType.DefaultValue(this.Parameter.Register.Content.Length);
			this.addCommandAction(new ParameterUndoCommand(this, this.Parameter.CurrentValue, defaultValue));
			this.Parameter.CurrentValue = defaultValue;
			this.UpdateValueEditor();
		}

		public void CompareModuleValueWithCurrentValue()
		{
			// The flag is true only while a communicator is connected, the data type reports the
			// values as different, a current value exists and the parameter isn't refreshing. The
			// group then recomputes its own summary from its parameters.
			if (this.GroupViewModel.ConfigurationViewModel.CommunicationView != null && this.GroupViewModel.ConfigurationViewModel.CommunicationView.SelectedCommunicator.Communicator.IsConnected &&
				!this.Parameter.DataType.IsEqualsValues(this.Parameter.ModuleValue, this.Parameter.CurrentValue) &&
				this.Parameter.CurrentValue != null &&
				!this.Parameter.IsRefreshing)
			{
				this.CurrentValueIsNotEqualModuleValue = true;
			}
			else
			{
				this.CurrentValueIsNotEqualModuleValue = false;
			}
			this.RaisePropertyChanged("CurrentValueIsNotEqualModuleValue");

			this.GroupViewModel.UpdateIsContainsNotWriteParameters();
		}

		/// <summary> Производит попытку копирования значения модуля в значение параметра конфигурации. </summary>
		public void CopyModuleValueToCurrentValue()
		{
			// Skipped for write-only registers, and no undo step is recorded for this copy.
			if (this.Parameter.Register.AccessMode != ERegisterAccessMode.WriteOnly)
			{
				this.Parameter.CurrentValue = this.Parameter.ModuleValue;
				this.UpdateValueEditor();
			}
		}

		/// <summary> Производит попытку копирования значения параметра конфигурации в значение модуля. </summary>
		public void CommitCurrentValue()
		{
			if (this.Parameter.Register.AccessMode != ERegisterAccessMode.ReadOnly)
			{
				// Writes the current value into the register's content buffer starting at offset
				// 0; for read-only registers the buffer stays unchanged.
				this.Parameter.DataType.CommitValue(this.Parameter.CurrentValue, this.Parameter.Register.Content, 0);
			}
		}

		public void ShowAccent()
		{
			// If the group wasn't selected, it is selected and Accent stays true. If it already
			// was selected, Accent is set true and then false, so bindings see two change
			// notifications in a row.
			bool isGroupSelected = this.GroupViewModel.IsSelected;
			if (!this.GroupViewModel.IsSelected)
			{
				this.GroupViewModel.IsSelected = true;
			}
			this.Accent = true;
			if (isGroupSelected)
			{
				this.Accent = false;
			}
		}

		internal void UpdateValueEditor()
		{
			// Before the editor is first created there is nothing to refresh; LoadValueEditor does
			// the first update itself.
			if (this.valueEditor == null)
			{
				return;
			}

			// Null is passed on as null; otherwise the data type formats the value with the
			// parameter's format. Pushing a value from the model also clears any earlier parse
			// error.
			this.valueEditor.UpdateValue(this.Parameter.CurrentValue == null ? null : this.Parameter.DataType.ConvertToString(this.Parameter.CurrentValue, this.Parameter.Format));
			this.ValueIsNotValid = false;
		}

		void LoadValueEditor()
		{
			if (this.valueEditor != null)
			{
				return;
			}

			// The editor type is chosen by the data type's cell type name. If no plugin matches,
			// an error is shown only when a name was given, and a simple cell editor is used
			// instead, so the field is set from here on.
			this.valueEditor = PluginHost.GetNewPluginInstanceByName<CellValueEditorBase>(this.Parameter.DataType.CellTypeName);
			if (this.valueEditor == null)
			{
				if (!string.IsNullOrEmpty(this.Parameter.DataType.CellTypeName))
				{
					Locator.VisualController.ShowInfoMessage(new InfoMessageData(string.Format(Resources.PluginNotFound, this.Parameter.DataType.CellTypeName),
						messageType: EInfoMessageType.Error));
				}

				this.valueEditor = new SimpleCellEditorViewModel();
			}
			this.valueEditor.SetParameter(this.Parameter);
			this.valueEditor.SetHost(this.configurationViewModel);
			this.UpdateValueEditor();
			// The handler is attached last, after the initial value push, so only later editor
			// changes reach ValueEditorValueChanged.
			this.valueEditor.ValueChanged += this.ValueEditorValueChanged;
		}

		void ValueEditorValueChanged(object sender, CellValueEditorValueChangedEventArgs e)
		{
			// Clearing through the editor sets the value to null without recording an undo step,
			// unlike ResetToNullValue.
			if (e.StringValue == null)
			{
				this.Parameter.CurrentValue = null;
				this.UpdateValueEditor();
			}
			else
			{
				object newValue;
				// On a failed parse the current value stays unchanged and only the invalid flag is
				// raised; the next UpdateValueEditor clears it again.
				if (this.Parameter.DataType.TryParse(e.StringValue, this.Parameter.Format, out newValue))
				{
					object oldValue = this.Parameter.CurrentValue;
					this.Parameter.CurrentValue = newValue;
					// Refreshing with the parsed value replaces the typed text with the data
					// type's own formatting of it.
					this.UpdateValueEditor();
					// Compared by value through the data type, so an equal number typed again
					// records no step.
					if (!this.Parameter.DataType.IsEqualsValues(oldValue, this.Parameter.CurrentValue))
					{
						this.addCommandAction(new ParameterUndoCommand(this, oldValue, this.Parameter.CurrentValue));
					}
				}
				else
				{
					this.ValueIsNotValid = true;
				}
			}
		}

		#endregion
	}
}
