using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Helper;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.Plugins;
using ModuleConfigurator.Properties;
using ModuleConfigurator.ViewModel;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using DialogResult = System.Windows.Forms.DialogResult;

namespace ModuleConfigurator.DefaultPlugins
{
	#region Класс DefaultNodeEditorViewModel

	/// <summary>
	/// Модель представления параметров.
	/// </summary>
	public class DefaultNodeEditorViewModel : NodeEditorBase, IDefaultNodeEditor
	{
		private bool isSelected = false;
		private bool isEnableTable;
		private bool isFoundTextMatched;
		private bool isContainsParametersWithFoundTextMatched;
		private bool isExpanded;

		/// <summary>
		/// Существуют ли данные для кэша.
		/// </summary>
		public bool IsCacheExist => ParameterGroup.Caches.Count() > 0;

		///<summary>
		/// Конструктор.
		/// </summary>
		public DefaultNodeEditorViewModel( IParameterGroup parameterGroup, Action<ISimpleCommand> addCommandAction, ModuleLayoutViewModel configurationViewModel, DefaultNodeEditorViewModel parentParameterGroupViewModel )
		{
			// The parent must be set before child groups are built, because each child receives
			// this instance as its parent and walks upward through it.
			ParentParameterGroupViewModel = parentParameterGroupViewModel;
			ConfigurationViewModel = configurationViewModel;
			ParameterGroup = parameterGroup;

			// One view model per parameter, in the group's own order; paste matches clipboard
			// entries to parameters by this order.
			ParameterViewModels = new List<ParameterViewModel>();
			foreach( IParameter parameter in ParameterGroup.Parameters )
			{
				ParameterViewModels.Add( new ParameterViewModel( parameter, addCommandAction, this, ConfigurationViewModel ) );
			}

			ParameterGroupViewModels = new List<DefaultNodeEditorViewModel>();
			// Child groups that are private-only are skipped unless the user holds the private
			// write right, so they never appear in the tree, the copy or the paste.
			foreach( IParameterGroup parameterGroup1 in ParameterGroup.ChildGroups )
			{
				var isPrivateParameters = parameterGroup1.IsPrivateVisibleOnly && !Locator.UserRights.Contains( EUserRight.PrivateWriteAccessParametersWriteToModule );
				if( isPrivateParameters )
					continue;

				ParameterGroupViewModels.Add( new DefaultNodeEditorViewModel( parameterGroup1, addCommandAction, configurationViewModel, this ) );
			}

			// This is a separate list from ParameterGroupViewModels so that table mode can clear
			// the displayed children without losing the hierarchy used for paste and the
			// unsaved-value check.
			ParameterGroupViewModelsView = new List<DefaultNodeEditorViewModel>();
			ParameterGroupViewModelsView.AddRange( ParameterGroupViewModels );

			ParametersCollectionView = (CollectionView)CollectionViewSource.GetDefaultView( ParameterViewModels );
			// Grouping is added only when at least one parameter has a group name, so a flat list
			// shows no empty group header.
			if( ParameterViewModels.Exists( x => !string.IsNullOrEmpty( x.GroupName ) ) )
				ParametersCollectionView.GroupDescriptions.Add( new PropertyGroupDescription( "GroupName" ) );

			SetToDefaultValuesCommand = new RelayCommand( () => Locator.VisualController.ShowMessageBox( Resources.DefaultNodeEditorViewModel_SetDefaultValuesQuestion, MessageBoxButton.YesNo, MessageBoxIcon.Question, 
				r =>
				{
					// Any answer other than Yes, including closing the box, leaves every value
					// unchanged.
					if( r != DialogResult.Yes )
						return;

					// Only this group's own parameters are reset; child groups are left as they
					// are.
					foreach( ParameterViewModel parameterViewModel in ParameterViewModels )
					{
						parameterViewModel.SetDefaultValue();
					}
				} ) );

			CopyParameterValuesCommand = new RelayCommand( () => Copy() );
			CopyParameterValuesWithChildCommand = new RelayCommand( () => Copy( true ) );
			PasteParameterValuesCommand = new RelayCommand( () =>
			{
				IDataObject iDataObject = Clipboard.GetDataObject();
				if( iDataObject != null && iDataObject.GetDataPresent( typeof( List<ClipboardParameterGroupData> ) ) )
				{
					var dataList = ( List<ClipboardParameterGroupData> )iDataObject.GetData( typeof( List<ClipboardParameterGroupData> ) );
					var parameterUndoCommands = new List<ParameterUndoCommand>();

					// The paste pairs entries by position: item i of the clipboard list goes to
					// parameter i in the depth-first order of this group and its children. Copy
					// skips read-only and refreshing parameters, and so does paste, so the
					// positions line up with the copy source.
					List<ParameterViewModel> parameters = GetAllParameterViewModels().FindAll( x => !x.Parameter.IsRefreshing && x.Parameter.Register.AccessMode != ERegisterAccessMode.ReadOnly );
					for( var i = 0; i < parameters.Count; i++ )
					{
						if( dataList == null )
							continue;

						// A shorter clipboard list leaves the remaining parameters untouched.
						if( i >= dataList.Count )
							break;

						ParameterViewModel parameter = parameters[i];
						ClipboardParameterGroupData cbData = dataList[i];

						// An entry is written only when its data type text equals the parameter's,
						// so a mismatch skips that parameter but keeps the pairing for later ones.
						if( parameter.Parameter.DataType.ToString() == cbData.DataTypeInfo )
						{
							parameterUndoCommands.Add( new ParameterUndoCommand( parameter,
								parameter.Parameter.CurrentValue, cbData.Value ) );
							parameter.Parameter.CurrentValue = cbData.Value;
						}

						parameter.UpdateValueEditor();
					}

					// A single undo step holds every pasted value; nothing is added when no value
					// was written.
					if( parameterUndoCommands.Count > 0 )
						addCommandAction( new ParametersUndoCommand( parameterUndoCommands ) );
				}
			} );

			// This is set last because the setter clears ParameterGroupViewModelsView, which must
			// already be filled.
			IsEnableTable = parameterGroup.IsEnableTable();
		}

		/// <summary>
		/// Название группы.
		/// </summary>
		public override string Name => null;

		/// <summary>
		/// Таблица включена.
		/// </summary>
		public bool IsEnableTable
		{
			get => isEnableTable;
			private set
			{
				isEnableTable = value;
				if( isEnableTable )
					ParameterGroupViewModelsView.Clear();
			}
		}

		/// <summary>
		/// Представление, связанное с коллекцией параметров.
		/// </summary>
		public CollectionView ParametersCollectionView { get; }

		/// <summary>
		/// Список моделей отображения конфигураций параметров, расположенных в текущей группе.
		/// </summary>
		public List<ParameterViewModel> ParameterViewModels { get; }

		/// <summary>
		/// Отображение, если параметры не найдены.
		/// </summary>
		public Visibility ParametersNotFound => ParameterViewModels.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

		/// <summary>
		/// Видимость парметров
		/// </summary>
		public Visibility ParametersVisibility => ParameterViewModels.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

		/// <summary>
		/// Дочерние группы.
		/// </summary>
		public List<DefaultNodeEditorViewModel> ParameterGroupViewModels { get; }

		/// <summary>
		/// Дочерние группы отображаемые.
		/// </summary>
		public List<DefaultNodeEditorViewModel> ParameterGroupViewModelsView { get; }

		/// <summary>
		/// Модель конфигурации группы параметров.
		/// </summary>
		public IParameterGroup ParameterGroup { get; }

		/// <summary>
		/// Выбранный параметр.
		/// </summary>
		public ObservableCollection<ParameterViewModel> SelectedParameters { get; set; }

		/// <summary>
		/// Модель представления родительской группы.
		/// </summary>
		public DefaultNodeEditorViewModel ParentParameterGroupViewModel { get; }

		/// <summary>
		/// Модель представления конфигурации.
		/// </summary>
		public ModuleLayoutViewModel ConfigurationViewModel { get; set; }

		/// <summary>
		/// Команда для копирования всех параметров группы.
		/// </summary>
		public ICommand CopyParameterValuesCommand { get; set; }

		/// <summary>
		/// Команда для копирования всех параметров группы с дочерними группами.
		/// </summary>
		public ICommand CopyParameterValuesWithChildCommand { get; set; }

		/// <summary>
		/// Команда для вставки скопированного списка параметров.
		/// </summary>
		public ICommand PasteParameterValuesCommand { get; set; }

		/// <summary>
		/// Существуют ли незаписанные параметры в группе.
		/// </summary>
		public bool IsContainsNotWriteParameters
		{
			get
			{
				var isExist = false;
				CheckContainsAllChildGroupsNotWriteParameters( this, ref isExist );
				// The unsaved-values mark is shown only when the node is collapsed or shown as a
				// table, where the changed rows themselves are not visible.
				return isExist && ( !isExpanded || IsEnableTable );
			}
		}

		/// <summary>
		/// Найдена ли совпадающая часть текста внутри параметра.
		/// </summary>
		public bool IsFoundTextMatched
		{
			get => isFoundTextMatched;
			set
			{
				isFoundTextMatched = value;
				RaisePropertyChanged( "IsFoundTextMatched" );

			    // Any change of the match flag also expands or collapses the parent, so clearing
			    // it collapses the parent.
			    if( ParentParameterGroupViewModel != null )
					ParentParameterGroupViewModel.IsExpanded = isFoundTextMatched;
			}
		}

		/// <summary>
		/// Содержит ли группа парметры, связанные с поиском.
		/// </summary>
		public bool IsContainsParametersWithFoundTextMatched
		{
			get => isContainsParametersWithFoundTextMatched;
			set
			{
				isContainsParametersWithFoundTextMatched = value;
				RaisePropertyChanged( "IsContainsParametersWithFoundTextMatched" );
			}
		}

		/// <summary>
		/// Расширен ли TreeViewItem.
		/// </summary>
		public bool IsExpanded
		{
			get => isExpanded;
			set
			{
				isExpanded = value;
				RaisePropertyChanged( "IsExpanded" );
				// The expanded state feeds IsContainsNotWriteParameters, so that property is
				// raised for this group and every ancestor.
				UpdateIsContainsNotWriteParameters();
			}
		}

		/// <summary>
		/// Выбрано ли дерево.
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				isSelected = value;
				RaisePropertyChanged( "IsSelected" );

				// Deselecting only raises the change; selection and expansion are driven by
				// selecting.
				if( !isSelected )
					return;

				ConfigurationViewModel.SelectedGroup = this;

				if( ParentParameterGroupViewModel != null )
					ExpandAllParentGroups( ParentParameterGroupViewModel, isSelected );
			}
		}

		/// <summary>
		/// Команда сброса всех параметров на значения по умолчанию.
		/// </summary>
		public ICommand SetToDefaultValuesCommand { get; set; }

		/// <summary>
		/// Представление.
		/// </summary>
		public override Visual View => new DefaultNodeEditorView( this );

		/// <summary>
		/// Обновить просмотр.
		/// </summary>
		public override void Refresh()
		{
			ParameterViewModels.ForEach( x => x.UpdateValueEditor() );
		}

		/// <summary>
		/// Обновление параметров, связанных с обновлением.
		/// </summary>
		public override void RefreshRefreshingParameters()
		{
			foreach( ParameterViewModel param in ParameterViewModels.Where( param => param.Parameter.IsRefreshing ) )
			{
				param.UpdateValueEditor();
			}
		}

		/// <summary>
		/// Скопировать значения параметров.
		/// </summary>
		/// <param name="withChild">Скопировать информацию о параметрах с дочерних групп.</param>
		private void Copy( bool withChild = false )
		{
			IEnumerable<IParameter> parametersList;

			if( withChild )
				parametersList = ParameterGroup.GetAllParametersFromParameterGroup().FindAll( x => !x.IsRefreshing && x.Register.AccessMode != ERegisterAccessMode.ReadOnly );
			else
				parametersList = ParameterGroup.Parameters.Where( x => !x.IsRefreshing && x.Register.AccessMode != ERegisterAccessMode.ReadOnly );

			var copiedArray = parametersList.Select( param => new ClipboardParameterGroupData { DataTypeInfo = param.DataType.ToString(), Value = param.CurrentValue } ).ToList();

			// The clipboard is cleared first so that no older formats stay beside the new list.
			Clipboard.Clear();

			var dataObject = new DataObject();
			dataObject.SetData( copiedArray );

			Clipboard.SetDataObject( dataObject );
		}

		/// <summary>
		/// Проверить всю иерархию на наличие несохраненных параметров.
		/// </summary>
		private static void CheckContainsAllChildGroupsNotWriteParameters( DefaultNodeEditorViewModel groupViewModel, ref bool isExist )
		{
			// Once a match is found, later sibling subtrees are not searched.
			if( isExist )
				return;

			if( groupViewModel.ParameterViewModels.Exists( x => x.CurrentValueIsNotEqualModuleValue ) )
			{
				isExist = true;
				return;
			}

			foreach( DefaultNodeEditorViewModel defaultNodeEditorViewModel in groupViewModel.ParameterGroupViewModels )
			{
				CheckContainsAllChildGroupsNotWriteParameters( defaultNodeEditorViewModel, ref isExist );
			}
		}

		public void UpdateIsContainsNotWriteParameters()
		{
			RaisePropertyChanged( "IsContainsNotWriteParameters" );
			ParentParameterGroupViewModel?.UpdateIsContainsNotWriteParameters();
		}

		/// <summary>
		/// Развернуть/Свернуть все родительские группы, если совпадение находится в дочерней группе.
		/// </summary>
		/// <param name="groupViewModel">Модель группы параметров.</param>
		/// <param name="isExpand">Развернуть/Свернуть.</param>
		public void ExpandAllParentGroups( DefaultNodeEditorViewModel groupViewModel, bool isExpand )
		{
			while( true )
			{
				if( groupViewModel == null )
					break;

				if( groupViewModel.IsExpanded != isExpand )
					groupViewModel.IsExpanded = isExpand;

				groupViewModel = groupViewModel.ParentParameterGroupViewModel;
			}
		}

		/// <summary>
		/// Получить список конфигураций параметров текущей группы параметров и списки конфигураций параметров всех дочерних групп.
		/// </summary>
		public List<ParameterViewModel> GetAllParameterViewModels( bool considerSkipGlobalCommandsProperty = false )
		{
			var parametersList = new List<ParameterViewModel>();

			FillParametersListFromParametersGroup( this, parametersList, considerSkipGlobalCommandsProperty );

			return parametersList;
		}

		/// <summary>
		/// Заполнить список конфигураций параметров текущей группы параметров и списки конфигураций параметров всех дочерних групп.
		/// </summary>
		/// <param name="group">Модель группы параметров.</param>
		/// <param name="parametersList">Список конфигураций параметров.</param>
		/// <param name="considerSkipGlobalCommandsProperty">Учитывать свойство для пропуска глобальных команд.</param>
		private static void FillParametersListFromParametersGroup( DefaultNodeEditorViewModel group, List<ParameterViewModel> parametersList, bool considerSkipGlobalCommandsProperty )
		{
			// When asked, a group marked SkipGlobalCommands is left out together with all its
			// children.
			if( considerSkipGlobalCommandsProperty && group.ParameterGroup.SkipGlobalCommands )
				return;

			parametersList.AddRange( group.ParameterViewModels );
			foreach( DefaultNodeEditorViewModel defaultNodeEditorViewModel in group.ParameterGroupViewModels )
			{
				FillParametersListFromParametersGroup( defaultNodeEditorViewModel, parametersList, considerSkipGlobalCommandsProperty );
			}
		}

		public List<DefaultNodeEditorViewModel> GetAllGroupViewModels()
		{
			var groupList = new List<DefaultNodeEditorViewModel>();

			FillGroupListFromParametersGroup( this, groupList );

			return groupList;
		}

		/// <summary>
		/// Only descendants are added, not the group itself; the order is each level's children,
		/// followed by each child's descendants.
		/// </summary>
		private static void FillGroupListFromParametersGroup( DefaultNodeEditorViewModel group, List<DefaultNodeEditorViewModel> groupList )
		{
			groupList.AddRange( group.ParameterGroupViewModels );
			foreach( DefaultNodeEditorViewModel defaultNodeEditorViewModel in group.ParameterGroupViewModels )
			{
				FillGroupListFromParametersGroup( defaultNodeEditorViewModel, groupList );
			}
		}

		/// <summary>
		/// The class must stay serializable because its list is placed on the clipboard as data and
		/// read back from it.
		/// </summary>
		[Serializable]
		public class ClipboardParameterGroupData
		{
			public string DataTypeInfo { get; set; }
			public object Value { get; set; }
		}
	}

	#endregion Класс DefaultNodeEditorViewModel
}
