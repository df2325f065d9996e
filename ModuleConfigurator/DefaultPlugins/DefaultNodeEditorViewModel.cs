/*
 * Wraps a parameter group as one node of a tree. The constructor builds a ParameterViewModel for
 * each parameter and, recursively, a child node for each visible child group, and each child keeps
 * a link to its parent. These parent links carry state upward: selecting a node expands all its
 * ancestors, a search match sets the parent's expansion, and every expansion change re-raises the
 * changed-values flag up to the root. Copy puts type names and current values on the clipboard,
 * and paste reads them back by position under a single undo command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.Plugins;
using ModuleConfigurator.Properties;
using ModuleConfigurator.ViewModel;
using MessageBox = System.Windows.MessageBox;
using Clipboard = System.Windows.Clipboard;
using DataObject = System.Windows.DataObject;
using IDataObject = System.Windows.IDataObject;

namespace ModuleConfigurator.DefaultPlugins
{
   public class DefaultNodeEditorViewModel : NodeEditorBase, IDefaultNodeEditor
   {
      private bool isContainsParametersWithFoundTextMatched;
      private bool isEnableTable;
      private bool isExpanded;
      private bool isFoundTextMatched;
      private bool isSelected;

      /// <summary>
      /// Builds the whole subtree eagerly, because each child's constructor builds its own children
      /// in turn. The parent argument is null only for the root node, which is why every upward
      /// walk stops at null.
      /// </summary>
      public DefaultNodeEditorViewModel(IParameterGroup parameterGroup,
                                        Action<ISimpleCommand> addCommandAction,
                                        ModuleLayoutViewModel configurationViewModel,
                                        DefaultNodeEditorViewModel parentParameterGroupViewModel = null)
      {
         isSelected = false;
         ParentParameterGroupViewModel = parentParameterGroupViewModel;
         ConfigurationViewModel = configurationViewModel;
         ParameterGroup = parameterGroup;
         ParameterViewModels = new List<ParameterViewModel>();
         // One view model per parameter, in the group's own order; paste relies on this order to
         // pair clipboard values with parameters by position.
         foreach (IParameter parameter in ParameterGroup.Parameters)
            ParameterViewModels.Add(new ParameterViewModel(parameter, addCommandAction, this, ConfigurationViewModel));

         ParameterGroupViewModels = new List<DefaultNodeEditorViewModel>();
         // A child group marked private-visible is left out unless the user holds the private
         // write right; a left-out group and its parameters are then absent from every tree walk
         // here, paste included.
         foreach (IParameterGroup parametrGroup in ParameterGroup.ChildGroups)
            if (!parametrGroup.IsPrivateVisibleOnly || Locator.UserRights.Contains(EUserRight.PrivateWriteAccessParametersWriteToModule))
               ParameterGroupViewModels.Add(new DefaultNodeEditorViewModel(parametrGroup, addCommandAction, configurationViewModel, this));

         // Kept as a separate list from ParameterGroupViewModels, so IsEnableTable can empty the
         // displayed children while the tree walks still see them.
         ParameterGroupViewModelsView = new List<DefaultNodeEditorViewModel>();
         ParameterGroupViewModelsView.AddRange(ParameterGroupViewModels);

         // WPF shares one default view per source collection, so the grouping added below applies
         // to every binding that uses the default view of ParameterViewModels.
         ParametersCollectionView = (CollectionView)CollectionViewSource.GetDefaultView(ParameterViewModels);

         // Grouping by GroupName is added only when at least one parameter has a non-empty group
         // name; otherwise the list stays flat.
         if (ParameterViewModels.Exists(x => !string.IsNullOrEmpty(x.GroupName)))
            ParametersCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));

         // Resets only after a Yes answer, and only this group's own parameters; child groups keep
         // their values.
         SetToDefaultValuesCommand = new RelayCommand(() => Locator.VisualController.ShowMessageBox(Resources.DefaultNodeEditorViewModel_SetDefaultValuesQuestion,
                                                                                                   MessageBoxButton.YesNo, MessageBoxIcon.Question, r =>
                                                                                                                                                    {
                                                                                                                                                       if (r == DialogResult.Yes)
                                                                                                                                                       {
                                                                                                                                                          foreach (ParameterViewModel parameterViewModel in ParameterViewModels)
                                                                                                                                                          {
                                                                                                                                                             parameterViewModel
                                                                                                                                                                   .SetDefaultValue();
                                                                                                                                                          }
                                                                                                                                                       }
                                                                                                                                                    }));

         CopyParameterValuesCommand = new RelayCommand(() => Copy(false));
         CopyParameterValuesWithChildCommand = new RelayCommand(() => Copy(true));

         PasteParameterValuesCommand = new RelayCommand(() =>
                                                        {
                                                           // Paste does nothing unless the clipboard holds a
                                                           // list of ClipboardParameterGroupData, for example
                                                           // when text was copied elsewhere.
                                                           IDataObject data = Clipboard.GetDataObject();

                                                           if (data == null || !data.GetDataPresent(typeof(List<ClipboardParameterGroupData>)))
                                                              return;

                                                           var parameterData = (List<ClipboardParameterGroupData>)data.GetData(typeof(List<ClipboardParameterGroupData>));

                                                           var parameterUndoCommands = new List<ParameterUndoCommand>();

                                                           // Values are matched by position against this group
                                                           // and all its subgroups, depth first. For example,
                                                           // copying three values onto a group with five
                                                           // parameters fills the first three and leaves the
                                                           // other two unchanged. Refreshing and read-only
                                                           // parameters are skipped, as Copy skips them, so the
                                                           // positions line up.
                                                           List<ParameterViewModel> parameterListViewModels = GetAllParameterViewModels().FindAll(x => IsCopied(x.Parameter));

                                                           for (int i = 0; i < parameterListViewModels.Count; i++)
                                                           {
                                                              // If the data cannot be read, every pass does
                                                              // nothing and no undo command is added.
                                                              if (parameterData != null)
                                                              {
                                                                 // Once the clipboard entries run out the loop stops;
                                                                 // if the clipboard holds more values than there are
                                                                 // targets, the extra values are ignored.
                                                                 if (i < parameterData.Count)
                                                                 {
                                                                    ParameterViewModel parameterViewModel = parameterListViewModels[i];


                                                                    ClipboardParameterGroupData currentParametr = parameterData[i];
                                                                    // A value is applied only when the type names match
                                                                    // as strings. A mismatch leaves that parameter
                                                                    // unchanged, but the following positions still pair
                                                                    // by index, so the rest is not shifted. For example,
                                                                    // clipboard types [Int32, Single] pasted onto
                                                                    // [Boolean, Single] change only the second
                                                                    // parameter.
                                                                    if (parameterViewModel.Parameter.DataType.ToString() == currentParametr.DataTypeInfo)
                                                                    {
                                                                       // The old value is captured before the assignment
                                                                       // below, so undo can restore it.
                                                                       parameterUndoCommands.Add(new ParameterUndoCommand(parameterViewModel,
                                                                                                                          parameterViewModel.Parameter.CurrentValue,
                                                                                                                          currentParametr.Value));
                                                                       parameterViewModel.Parameter.CurrentValue = currentParametr.Value;
                                                                    }


                                                                    // Runs for every paired position, including ones
                                                                    // whose type did not match.
                                                                    parameterViewModel.UpdateValueEditor();
                                                                 }
                                                                 else
                                                                    break;
                                                              }
                                                           }

                                                           // All changes from one paste form a single undo
                                                           // step; a paste that changed nothing records no
                                                           // step.
                                                           if (parameterUndoCommands.Count > 0)
                                                              addCommandAction(new ParametersUndoCommand(parameterUndoCommands));
                                                        });
         // Set last because the setter clears ParameterGroupViewModelsView, which must already be
         // filled.
         IsEnableTable = parameterGroup.IsEnableTable();
      }

      public override string Name
      {
         get { return null; }
      }

      /// <summary>
      /// When true, child groups are removed only from the displayed list, so they are not shown as
      /// separate nodes, while ParameterGroupViewModels and the tree walks keep them. Setting the
      /// property back to false does not restore the displayed list.
      /// </summary>
      public bool IsEnableTable
      {
         get { return isEnableTable; }
         private set
         {
            isEnableTable = value;
            if (!isEnableTable)
               return;
            ParameterGroupViewModelsView.Clear();
         }
      }

      public CollectionView ParametersCollectionView { get; private set; }
      public List<ParameterViewModel> ParameterViewModels { get; private set; }

      /// <summary>
      /// Counts only this group's own parameters, not those of child groups; ParametersVisibility
      /// is its exact complement.
      /// </summary>
      public Visibility ParametersNotFound
      {
         get { return ParameterViewModels.Count == 0 ? Visibility.Visible : Visibility.Collapsed; }
      }

      public Visibility ParametersVisibility
      {
         get { return ParameterViewModels.Count > 0 ? Visibility.Visible : Visibility.Collapsed; }
      }

      public List<DefaultNodeEditorViewModel> ParameterGroupViewModels { get; private set; }
      public List<DefaultNodeEditorViewModel> ParameterGroupViewModelsView { get; private set; }
      public IParameterGroup ParameterGroup { get; private set; }
      public ObservableCollection<ParameterViewModel> SelectedParameters { get; set; }
      public DefaultNodeEditorViewModel ParentParameterGroupViewModel { get; private set; }
      public ModuleLayoutViewModel ConfigurationViewModel { get; set; }
      public ICommand CopyParameterValuesCommand { get; set; }
      public ICommand CopyParameterValuesWithChildCommand { get; set; }
      public ICommand PasteParameterValuesCommand { get; set; }

      /// <summary>
      /// True when this group or any descendant has a parameter whose current value differs from
      /// the module value, and this node is collapsed or in table mode. For example, a collapsed
      /// parent with a changed value in a grandchild reports true; once expanded it reports false,
      /// and the flag shows on the child nodes that are now visible.
      /// </summary>
      public bool IsContainsNotWriteParameters
      {
         get
         {
            var isExist = false;
            CheckContainsAllChildGroupsNotWriteParameters(this, ref isExist);
            return isExist && (!isExpanded || IsEnableTable);
         }
      }

      public bool IsFoundTextMatched
      {
         get { return isFoundTextMatched; }
         // Sets only the immediate parent's expansion, and to the same value, so clearing a match
         // also collapses the parent.
         set
         {
            isFoundTextMatched = value;
            RaisePropertyChanged("IsFoundTextMatched");
            if (ParentParameterGroupViewModel != null)
               ParentParameterGroupViewModel.IsExpanded = isFoundTextMatched;
         }
      }

      public bool IsContainsParametersWithFoundTextMatched
      {
         get { return isContainsParametersWithFoundTextMatched; }
         set
         {
            isContainsParametersWithFoundTextMatched = value;
            RaisePropertyChanged("IsContainsParametersWithFoundTextMatched");
         }
      }

      public bool IsExpanded
      {
         get { return isExpanded; }
         // The flag is re-raised here and on every ancestor, because each ancestor's
         // IsContainsNotWriteParameters depends on whether it is expanded.
         set
         {
            isExpanded = value;
            RaisePropertyChanged("IsExpanded");
            UpdateIsContainsNotWriteParameters();
         }
      }

      public bool IsSelected
      {
         get { return isSelected; }
         // Deselecting only raises the notification. Selecting makes this node the layout's
         // selected group and expands every ancestor, so the node becomes visible in the tree.
         set
         {
            isSelected = value;
            RaisePropertyChanged("IsSelected");
            if (!isSelected)
               return;
            ConfigurationViewModel.SelectedGroup = this;
            if (ParentParameterGroupViewModel != null)
               ExpandAllParentGroups(ParentParameterGroupViewModel, isSelected);
         }
      }

      public ICommand SetToDefaultValuesCommand { get; set; }

      /// <summary>
      /// A new view bound to this instance is created on each read.
      /// </summary>
      public override Visual View
      {
         get { return new DefaultNodeEditorView(this); }
      }


      #region Methods

      /// <summary>
      /// Updates only this group's own parameters, not those of child groups.
      /// </summary>
      public override void Refresh()
      {
         ParameterViewModels.ForEach(x => x.UpdateValueEditor());
      }

      public override void RefreshRefreshingParameters()
      {
         foreach (ParameterViewModel parameterViewModel in ParameterViewModels.Where(param => param.Parameter.IsRefreshing))
            parameterViewModel.UpdateValueEditor();
      }

      /// <summary>
      /// Copy and paste take only parameters that are neither refreshing nor read-only.
      /// </summary>
      private static bool IsCopied(IParameter parameter) =>
         !parameter.IsRefreshing && parameter.Register.AccessMode != ERegisterAccessMode.ReadOnly;

      /// <summary>
      /// With children, the parameter list comes from the model group's own recursive list; without
      /// children, it is only this group's direct parameters. Either way, IsCopied filters the
      /// parameters exactly as paste does.
      /// </summary>
      private void Copy(bool withChild)
      {
         IEnumerable<IParameter> copiedParameters;
         if (withChild)
         {
            copiedParameters = ParameterGroup.GetAllParametersFromParameterGroup().FindAll(IsCopied);
         }
         else
            copiedParameters = ParameterGroup.Parameters.Where(IsCopied);

         // Each entry holds the data type name as a string, which paste compares, together with
         // the current value object.
         var data = copiedParameters.Select(param => new ClipboardParameterGroupData
                                                        {
                                                           DataTypeInfo = param.DataType.ToString(), Value = param.CurrentValue
                                                        }).ToList();

         // Replaces whatever was on the clipboard. SetData with a single argument registers the
         // list under its own type as the format, which is the format paste checks with
         // GetDataPresent.
         Clipboard.Clear();
         var dataObject = new DataObject();
         dataObject.SetData(data);
         Clipboard.SetDataObject(dataObject);
      }

      /// <summary>
      /// A depth-first search that shares the result through ref; the early return skips all
      /// remaining groups once any changed value has been found.
      /// </summary>
      private static void CheckContainsAllChildGroupsNotWriteParameters(DefaultNodeEditorViewModel groupViewModel, ref bool isExist)
      {
         if (isExist)
            return;

         if (groupViewModel.ParameterViewModels.Exists(x => x.CurrentValueIsNotEqualModuleValue))
            isExist = true;
         else
         {
            foreach (DefaultNodeEditorViewModel parameterGroupViewModel in groupViewModel.ParameterGroupViewModels)
               CheckContainsAllChildGroupsNotWriteParameters(parameterGroupViewModel, ref isExist);
         }
      }

      /// <summary>
      /// Raises the notification on this node and then on each ancestor up to the root.
      /// </summary>
      public void UpdateIsContainsNotWriteParameters()
      {
         RaisePropertyChanged("IsContainsNotWriteParameters");
         if (ParentParameterGroupViewModel != null)
            ParentParameterGroupViewModel.UpdateIsContainsNotWriteParameters();
      }

      /// <summary>
      /// Walks from the given group up to the root. IsExpanded is set only where it differs,
      /// because each set re-raises the flag up the whole chain.
      /// </summary>
      public void ExpandAllParentGroups(DefaultNodeEditorViewModel groupViewModel, bool isExpand)
      {
         while (true)
         {
            if (groupViewModel == null)
               return;
            if (groupViewModel.IsExpanded != isExpand)
               groupViewModel.IsExpanded = isExpand;
            groupViewModel = groupViewModel.ParentParameterGroupViewModel;
         }
      }

      /// <summary>
      /// Pre-order result: this group's parameters first, then each child's subtree in order. When
      /// the flag is true, a group whose model sets SkipGlobalCommands is left out together with
      /// its whole subtree; paste uses the default of false.
      /// </summary>
      public List<ParameterViewModel> GetAllParameterViewModels(bool considerSkipGlobalCommandsProperty = false)
      {
         var parametersList = new List<ParameterViewModel>();
         FillParametersListFromParametersGroup(this, parametersList, considerSkipGlobalCommandsProperty);
         return parametersList;
      }

      private static void FillParametersListFromParametersGroup(DefaultNodeEditorViewModel group, List<ParameterViewModel> parametersList,
                                                                bool considerSkipGlobalCommandsProperty)
      {
         if (considerSkipGlobalCommandsProperty && group.ParameterGroup.SkipGlobalCommands)
            return;
         parametersList.AddRange(group.ParameterViewModels);
         foreach (DefaultNodeEditorViewModel parameterGroupViewModel in group.ParameterGroupViewModels)
            FillParametersListFromParametersGroup(parameterGroupViewModel, parametersList, considerSkipGlobalCommandsProperty);
      }

      /// <summary>
      /// Returns descendants only, not this group. Each level's direct children come before their
      /// own descendants, so children A and B, with A1 under A, give A, B, A1.
      /// </summary>
      public List<DefaultNodeEditorViewModel> GetAllGroupViewModels()
      {
         var groupList = new List<DefaultNodeEditorViewModel>();
         FillGroupListFromParametersGroup(this, groupList);
         return groupList;
      }

      private static void FillGroupListFromParametersGroup(DefaultNodeEditorViewModel group, List<DefaultNodeEditorViewModel> groupList)
      {
         groupList.AddRange(group.ParameterGroupViewModels);
         foreach (DefaultNodeEditorViewModel parameterGroupViewModel in group.ParameterGroupViewModels)
            FillGroupListFromParametersGroup(parameterGroupViewModel, groupList);
      }

      #endregion

      #region ClipboardParameterGroupData

      /// <summary>
      /// Marked serializable so that the clipboard can store a list of these entries.
      /// </summary>
      [Serializable]
      public class ClipboardParameterGroupData
      {
         public string DataTypeInfo { get; set; }
         public object Value { get; set; }
      }

      #endregion
   }
}
