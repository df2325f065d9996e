/*
 * Builds a WPF DataGrid in code that lays out a node's child groups as a table. SetParameters
 * queues BuildGrid on the dispatcher. BuildGrid creates the grid once and chooses a layout: groups
 * as rows with parameters as columns, parameters as rows with groups as columns, or pages of
 * groups offered through SplitColumnGroupItems. Choosing a page rebuilds the grid, or, with one
 * group per page, passes that group to a DefaultNodeEditorView. Cells bind to "Parameters[i]", so
 * a column's place in Columns must match the list index it shows. Selected cells get a LostFocus
 * handler that refreshes the edited parameter's editor.
 */
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.Plugins;
using ModuleConfigurator.Properties;
using ModuleConfigurator.ViewModel;
using ModuleConfigurator.XmlModuleConfigurationsProvider;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace ModuleConfigurator.DefaultPlugins
{
    public class TableNodeEditorViewModel : NodeEditorBase, IDefaultNodeEditor
    {
        /// <summary>
        /// Supplies the group definition and the child group view models; row building reads each
        /// group's parameters by position, so all groups are expected to list their parameters in
        /// the same order.
        /// </summary>
        private readonly DefaultNodeEditorViewModel defaultNodeEditorViewModel;
        private SplitColumnGroupItem selectedSplitColumnGroupItem;
        /// <summary>
        /// Number of groups per page; it stays 0 unless the combo box split layout sets it in
        /// BuildGrid.
        /// </summary>
        private int splitColumnsNumber;
        /// <summary>
        /// Cells with the element that carries their LostFocus handler, so reselecting a cell
        /// never attaches a second one; a cell whose element was regenerated gets one on the new
        /// element. Emptied with the grid when another page is built.
        /// </summary>
        private readonly Dictionary<DataGridCellInfo, FrameworkElement> dataGridCellsWithLostFocus =
            new Dictionary<DataGridCellInfo, FrameworkElement>();

        #region Public Propertis And Fields
        /// <summary>
        /// The reset command asks for confirmation first and, on Yes, sets every parameter of every
        /// child group back to its default value.
        /// </summary>
        public TableNodeEditorViewModel(DefaultNodeEditorViewModel _defaultNodeEditorViewModel)
        {
            defaultNodeEditorViewModel = _defaultNodeEditorViewModel;
            SplitColumnGroupItems = new ObservableCollection<SplitColumnGroupItem>();
            SetToDefaultValuesCommand = new RelayCommand(() => Locator.VisualController.ShowMessageBox(
                Resources.DefaultNodeEditorViewModel_SetDefaultValuesQuestion, MessageBoxButton.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question,
                r =>
                {
                    // Any answer other than Yes leaves all values unchanged.
                    if (r != System.Windows.Forms.DialogResult.Yes) return;
                    defaultNodeEditorViewModel.ParameterGroupViewModels.ForEach(
                        y => y.ParameterViewModels.ForEach(x => x.SetDefaultValue()));
                }));
        }


        public override string Name => "Table";

        /// <summary>
        /// Read by the view after BuildGrid raises its change notification; the decision comes from
        /// the configuration provider for this node's group.
        /// </summary>
        public Visibility NodeGroupsComboBoxVisibility => XmlConfigurationsProvider.EnableTableAsCombobox(defaultNodeEditorViewModel.ParameterGroup) ?
            Visibility.Visible : Visibility.Collapsed;

        public ObservableCollection<SplitColumnGroupItem> SplitColumnGroupItems { get; set; }

        /// <summary>
        /// Switching pages works in one of two ways. With one group per page, the page's single
        /// group goes to DefaultNodeEditor, which must already exist. Otherwise the grid is emptied
        /// and rebuilt for the page's groups. A null value is not handled, because the setter reads
        /// its groups.
        /// </summary>
        public SplitColumnGroupItem SelectedSplitColumnGroupItem
        {
            get { return selectedSplitColumnGroupItem; }
            set
            {
                selectedSplitColumnGroupItem = value;
                if (splitColumnsNumber == 1)
                {
                    DefaultNodeEditor.ViewModel = selectedSplitColumnGroupItem.ParameterGroupViewModels.First();
                }
                else
                {
                    // ItemsSource is set to null before Items.Clear, because WPF refuses to clear
                    // Items while an ItemsSource is in use. The LostFocus records are dropped
                    // because their cells belong to the previous page.
                    DataGrid.Columns.Clear();
                    DataGrid.ItemsSource = null;
                    DataGrid.Items.Clear();
                    dataGridCellsWithLostFocus.Clear();
                    BuildParametersAsRowsView(selectedSplitColumnGroupItem.ParameterGroupViewModels);
                }
            }
        }

        public ICommand SetToDefaultValuesCommand { get; set; }

        /// <summary>
        /// Plain property; BuildGrid raises its change notification by name after setting it.
        /// </summary>
        public Visibility TableDataGridVisibility { get; set; }

        public Visibility DefaultNodeEditorVisibility { get; set; }
        /// <summary>
        /// Created by CreateNewDataGrid. A non-null value tells BuildGrid the grid already exists.
        /// </summary>
        public ExtendedDataGrid DataGrid { get; set; }
        public Grid Grid { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Refreshes the editor of every parameter in every child group.
        /// </summary>
        public override void Refresh()
        {
            defaultNodeEditorViewModel.ParameterGroupViewModels.ForEach(g => g.ParameterViewModels.ForEach(x => x.UpdateValueEditor()));
        }

        /// <summary>
        /// Each read creates a new view bound to this view model.
        /// </summary>
        public override System.Windows.Media.Visual View => new TableNodeEditorView(this);

        /// <summary>
        /// Assigned only in the split layout with one group per page, before the first page is
        /// selected.
        /// </summary>
        public DefaultNodeEditorView DefaultNodeEditor { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handlers are removed from any previous grid, so a replaced grid no longer reports keys
        /// and selections to this view model.
        /// </summary>
        private void CreateNewDataGrid()
        {
            if (DataGrid != null)
            {
                DataGrid.KeyDown -= GridParameters_OnKeyDown;
                DataGrid.SelectedCellsChanged -= DataGridSelectedCellsChanged;
                DataGrid = null;
            }
            DataGrid = new ExtendedDataGrid();
            DataGrid.KeyDown += GridParameters_OnKeyDown;
            DataGrid.SelectedCellsChanged += DataGridSelectedCellsChanged;
        }

        /// <summary>
        /// After the base class takes the parameters, the grid is built later on the dispatcher.
        /// BuildGrid returns at once once a grid exists, so repeated calls do not rebuild it.
        /// </summary>
        public override void SetParameters(IEnumerable<IParameter> parameter)
        {
            base.SetParameters(parameter);
            Host.VisualController.Dispatcher.BeginInvoke(new Action(BuildGrid));
        }

        /// <summary>
        /// Ctrl+Shift+C with a non-empty selection copies row labels, one per line and without a
        /// trailing line break. The first selected item decides the row kind: parameter names for
        /// parameter rows, group names for group rows.
        /// </summary>
        private static void GridParameters_OnKeyDown(object sender, KeyEventArgs e)
        {
            var selected = ((DataGrid)sender).SelectedItems;
            if (!(selected.Count > 0 && e.Key == Key.C &&
                  e.KeyboardDevice.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))) return;
            var stringBuilder = new StringBuilder();
            if (selected[0] is ParameterRowItem)
            {
                foreach (ParameterRowItem parameterRow in selected)
                {
                    stringBuilder.Append(parameterRow.TableParameterHeader.ParameterViewModel.Name);
                    stringBuilder.AppendLine();
                }
            }
            if (selected[0] is GroupRowItem)
            {
                foreach (GroupRowItem groupRow in selected)
                {
                    stringBuilder.Append(groupRow.TableGroupHeader.DefaultNodeEditorViewModel.ParameterGroup.Name);
                    stringBuilder.AppendLine();
                }
            }
            Clipboard.SetText(stringBuilder.ToString().TrimEnd('\r', '\n'));
        }

        /// <summary>
        /// Chooses the table layout from the group's TableView. With Auto, 3 child groups of 8
        /// parameters give 8 &gt; 3, so parameters become rows with 3 group columns; 10 groups of 4
        /// parameters, or equal counts, give group rows with parameter columns. The per-group count
        /// comes from the first child group, and First throws when there are none.
        /// </summary>
        public void BuildGrid()
        {
            if (DataGrid != null) return;
            CreateNewDataGrid();

            var childGroupsNumber =
                defaultNodeEditorViewModel.ParameterGroup.ChildGroups.Count();
            var parametersPerGroupNumber =
                     defaultNodeEditorViewModel.ParameterGroup.ChildGroups.First().Parameters.Count();

            switch (defaultNodeEditorViewModel.ParameterGroup.TableView)
            {
                case ETableView.Auto:
                    if (parametersPerGroupNumber > childGroupsNumber)
                        BuildParametersAsRowsView(defaultNodeEditorViewModel.ParameterGroupViewModels);
                    else
                        BuildParametersAsColumnsView();
                    break;
                case ETableView.ParamatersAsColumns:
                    BuildParametersAsColumnsView();
                    break;
                case ETableView.NodesAsColumns:
                    // Without SplitColumnsNumber, every group becomes a column of one grid.
                    if (defaultNodeEditorViewModel.ParameterGroup.SplitColumnsNumber == null)
                    {
                        BuildParametersAsRowsView(defaultNodeEditorViewModel.ParameterGroupViewModels);
                        break;
                    }
                    switch (defaultNodeEditorViewModel.ParameterGroup.SplitColumnsView)
                    {
                        // Auto shows all groups as columns while their count stays within the
                        // configured maximum; above that, it splits them into combo box pages.
                        case ESplitColumnsView.Auto:
                            if (defaultNodeEditorViewModel.ParameterGroupViewModels.Count <= XmlConfigurationsProvider.BuildTableAsNodesMaxGroupsLength)
                                goto case ESplitColumnsView.AsNodes;
                            goto case ESplitColumnsView.AsComboBox;
                        case ESplitColumnsView.AsNodes:
                            BuildParametersAsRowsView(defaultNodeEditorViewModel.ParameterGroupViewModels);
                            break;
                        case ESplitColumnsView.AsComboBox:
                            var parameterGroups = defaultNodeEditorViewModel.ParameterGroupViewModels;
                            splitColumnsNumber =
                                defaultNodeEditorViewModel.ParameterGroup.SplitColumnsNumber.GetValueOrDefault();
                            // With one group per page, the single-group editor is shown in place
                            // of the grid.
                            TableDataGridVisibility = splitColumnsNumber == 1 ? Visibility.Collapsed : Visibility.Visible;
                            DefaultNodeEditorVisibility = splitColumnsNumber == 1 ? Visibility.Visible : Visibility.Collapsed;
                            RaisePropertyChanged("TableDataGridVisibility");
                            RaisePropertyChanged("DefaultNodeEditorVisibility");
                            // Pages are cut every splitColumnsNumber groups, so the value must be
                            // at least 1 for i to advance. With 7 groups and 3 per page: i=0 gives
                            // "Name 1-3", i=3 gives "Name 4-6", and at i=6 end is cut from 9 to 7,
                            // so start equals end and the label is "Name 7". The name is taken
                            // from the page's first group.
                            for (var i = 0; i < parameterGroups.Count; i += splitColumnsNumber)
                            {
                                var start = i + 1;
                                var end = i + splitColumnsNumber;
                                if (parameterGroups.Count < end) end = parameterGroups.Count;
                                var name = start == end ?
                                    $"{parameterGroups[i].ParameterGroup.Name} {start}" :
                                    $"{parameterGroups[i].ParameterGroup.Name} {start}-{end}";
                                var parameterGroupList = new List<DefaultNodeEditorViewModel>();
                                // Collects up to splitColumnsNumber groups; the last page holds
                                // whatever is left.
                                for (int j = i; j < i + splitColumnsNumber; j++)
                                {
                                    if (parameterGroups.Count > j)
                                        parameterGroupList.Add(parameterGroups[j]);
                                }
                                SplitColumnGroupItems.Add(new SplitColumnGroupItem()
                                {
                                    Name = name,
                                    ParameterGroupViewModels = parameterGroupList
                                });
                            }
                            // The editor must exist before the first page is selected, because the
                            // page setter assigns its ViewModel.
                            if (splitColumnsNumber == 1)
                            {
                                DefaultNodeEditor = new DefaultNodeEditorView();
                                RaisePropertyChanged("DefaultNodeEditor");
                            }
                            // Assigning the first page runs the setter, which fills the grid or
                            // the single-group editor for that page.
                            SelectedSplitColumnGroupItem = SplitColumnGroupItems.FirstOrDefault();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Tells the view that the combo box visibility and the freshly built DataGrid are
            // ready to be read.
            RaisePropertyChanged("NodeGroupsComboBoxVisibility");
            RaisePropertyChanged("DataGrid");
        }
        private void DataGridSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // LostFocus refreshes the edited parameter's editor; the handler finds it by the
            // column's place in Columns, which is its binding index even after the user drags
            // columns into another display order.
            if (e.AddedCells == null) return;
            foreach (DataGridCellInfo cellInfo in e.AddedCells)
            {
                // A cell is skipped only if it already has a handler on the same element; when the
                // cell's element was regenerated, GetCellContent returns a new one and it gets its
                // own handler.
                if (dataGridCellsWithLostFocus.ContainsKey(cellInfo) && dataGridCellsWithLostFocus[cellInfo] == cellInfo.Column.GetCellContent(cellInfo.Item))
                {
                    continue;
                }
                // GetCellContent returns null for a row that is not realized; such a cell gets no
                // handler now, but gets one when it is selected again after being realized.
                var contentPresenter = cellInfo.Column.GetCellContent(cellInfo.Item);
                if (contentPresenter != null)
                {
                    // The column index is captured when the handler is attached and used as the
                    // position in the row's Parameters list.
                    var columnIndex = DataGrid.Columns.IndexOf(cellInfo.Column);
                    contentPresenter.LostFocus += (se, ev) =>
                    {
                        // The row item's type tells which layout is active: parameter rows index
                        // across groups, group rows index across parameters.
                        var parameterRow = cellInfo.Item as ParameterRowItem;
                        if (parameterRow != null)
                            parameterRow.Parameters[columnIndex].UpdateValueEditor();
                        else
                            ((GroupRowItem)cellInfo.Item).Parameters[columnIndex].UpdateValueEditor();
                    };
                    dataGridCellsWithLostFocus[cellInfo] = contentPresenter;
                }
            }
        }

        /// <summary>
        /// Builds one GroupRowItem row per child group, with one column per parameter of the first
        /// group. The row header template finds its DataGridRowHeader and binds to that header's
        /// DataContext.TableGroupHeader, so each row is labelled by its group.
        /// </summary>
        private void BuildParametersAsColumnsView()
        {
            var dataTemplate = new DataTemplate();

            var content =
                new FrameworkElementFactory(typeof(ContentControl));
            var groupHeaderViewModelBindng = new Binding("DataContext.TableGroupHeader")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRowHeader), 1)
            };
            content.SetBinding(ContentControl.ContentProperty, groupHeaderViewModelBindng);
            dataTemplate.VisualTree = content;
            DataGrid.RowHeaderTemplate = dataTemplate;

            DataGrid.ItemsSource =
               defaultNodeEditorViewModel.ParameterGroupViewModels.Select(x => new GroupRowItem(x));

            int i = 0;
            foreach (var parameter in
                defaultNodeEditorViewModel.ParameterGroupViewModels.First().ParameterViewModels)
            {
                var dataGridColumn = new DataGridTemplateColumn { Header = new TableParameterHeaderViewModel(parameter) };
                var cellTemplate = new DataTemplate();
                var factory = new FrameworkElementFactory(typeof(ContentControl));

                // Postfix increment: the first parameter's column binds "Parameters[0]", the next
                // one "Parameters[1]", and so on.
                factory.SetBinding(ContentControl.ContentProperty, new Binding("Parameters[" + i++ + "]"));

                cellTemplate.VisualTree = factory;
                dataGridColumn.CellTemplate = cellTemplate;
                DataGrid.Columns.Add(dataGridColumn);
            }
        }

        /// <summary>
        /// Turns the groups on their side: row i collects the i-th parameter of each group, and
        /// column j shows group j through "Parameters[j]". For 2 groups of 3 parameters, that gives
        /// 3 rows with 2 entries each. Every group needs at least as many parameters as the first,
        /// or the indexing goes out of range.
        /// </summary>
        private void BuildParametersAsRowsView(List<DefaultNodeEditorViewModel> parameterGroups)
        {
            // This group style is what displays rows under GroupName headers once a group
            // description is added below.
            DataGrid.GroupStyle.Add(new GroupStyle()
            {
                Panel = new ItemsPanelTemplate
                {
                    VisualTree = new FrameworkElementFactory(typeof(DataGridRowsPresenter))
                }
            });

            DataTemplate dataTemplate = new DataTemplate();
            var content =
                new FrameworkElementFactory(typeof(ContentControl));
            var parameterHeaderViewModelBindng = new Binding("DataContext.TableParameterHeader")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRowHeader), 1)
            };
            content.SetBinding(ContentControl.ContentProperty, parameterHeaderViewModelBindng);
            dataTemplate.VisualTree = content;
            DataGrid.RowHeaderTemplate = dataTemplate;

            var parameterRowItems = new List<ParameterRowItem>();
            // The first group supplies the row count and the row headers.
            var parameterGroup = parameterGroups.First();
            for (int i = 0; i < parameterGroup.ParameterViewModels.Count; i++)
            {
                var parameterRowItem = new ParameterRowItem(parameterGroup.ParameterViewModels[i]);
                parameterRowItems.Add(parameterRowItem);
                foreach (var groupViewModel in parameterGroups)
                    parameterRowItem.Parameters.Add(groupViewModel.ParameterViewModels[i]);
            }

            int j = 0;

            foreach (var parameterGroupViewModel in parameterGroups)
            {
                var dataGridColumn = new DataGridTemplateColumn
                {
                    Header = new TableGroupHeaderViewModel(parameterGroupViewModel)
                };
                var cellTemplate = new DataTemplate();
                var factory = new FrameworkElementFactory(typeof(ContentControl));

                factory.SetBinding(ContentControl.ContentProperty, new Binding("Parameters[" + j++ + "]"));

                cellTemplate.VisualTree = factory;
                dataGridColumn.CellTemplate = cellTemplate;
                // A configured ColumnWidth applies to every group column alike; without it the
                // grid's default width is kept.
                if (defaultNodeEditorViewModel.ParameterGroup.ColumnWidth != null)
                    dataGridColumn.Width =
                        new DataGridLength(defaultNodeEditorViewModel.ParameterGroup.ColumnWidth.Value);
                DataGrid.Columns.Add(dataGridColumn);
            }

            // Rows are grouped by GroupName only if some parameter of the first group has a
            // non-empty GroupName; otherwise the rows stay a flat list.
            var viewSource = (CollectionView)CollectionViewSource.GetDefaultView(parameterRowItems);
            DataGrid.ItemsSource = viewSource;
            if (!parameterGroup.ParameterViewModels.Exists(x => !string.IsNullOrEmpty(x.GroupName)))
                return;
            PropertyGroupDescription groupDescription = new PropertyGroupDescription("GroupName");
            viewSource.GroupDescriptions.Add(groupDescription);
        }

        #endregion
    }

}
