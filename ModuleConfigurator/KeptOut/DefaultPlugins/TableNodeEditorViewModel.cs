/*
 * Shows a parameter group as one data grid; its child groups are expected to share the same
 * parameter list. SetParameters queues BuildGrid, which creates the grid once and picks a layout
 * from the group's TableView. One layout puts parameters in rows and groups in columns; the other
 * puts groups in rows and parameters in columns. With Split and tab view, the groups are cut into
 * chunks listed in SplitColumnGroupItems, and a chunk of one group is shown in a
 * DefaultNodeEditorView instead of the grid. Each cell binds by index into its row item's
 * Parameters list, and leaving a selected cell refreshes that parameter's editor.
 */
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
using System.Windows.Media;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Interfaces.Plugins;
using ModuleConfigurator.Properties;
using ModuleConfigurator.ViewModel;
using ModuleConfigurator.XmlModuleConfigurationsProvider;

namespace ModuleConfigurator.DefaultPlugins {
    public class TableNodeEditorViewModel : NodeEditorBase, IDefaultNodeEditor {
        /// <summary>
        /// Remembers each cell's editor element that has its LostFocus handler, so reselecting a
        /// cell does not attach a second one; a regenerated element gets its own. Emptied with the
        /// grid when another page is built.
        /// </summary>
        private readonly Dictionary<DataGridCellInfo, FrameworkElement> dataGridCellsWithLostFocus = new Dictionary<DataGridCellInfo, FrameworkElement>();
        /// <summary>
        /// The node being shown. Its ParameterGroupViewModels are the table's groups, and its
        /// ParameterGroup supplies the layout settings.
        /// </summary>
        private readonly DefaultNodeEditorViewModel defaultNodeEditorViewModel;
        private SplitColumnGroupItem selectedSplitColumnGroupItem;
        /// <summary>
        /// Set only for the TabsForColumns split view; elsewhere it stays 0. At 1, each chunk is a
        /// single group shown in DefaultNodeEditor rather than in the grid.
        /// </summary>
        private int splitColumnsNumber;
        public TableNodeEditorViewModel(DefaultNodeEditorViewModel defaultNodeEditorViewModel) {
            this.defaultNodeEditorViewModel = defaultNodeEditorViewModel;
            SplitColumnGroupItems = new ObservableCollection<SplitColumnGroupItem>();
            SetToDefaultValuesCommand = new RelayCommand(
                () =>
                Locator.VisualController.ShowMessageBox(Resources.DefaultNodeEditorViewModel_SetDefaultValuesQuestion,
                                                        MessageBoxButton.YesNo, System.Windows.Forms.MessageBoxIcon.Question,
                                                        r => {
                                                            // Any answer but Yes leaves the values untouched. On
                                                            // Yes, every parameter of every group is reset, not
                                                            // only those in the chunk on screen.
                                                            if (r != System.Windows.Forms.DialogResult.Yes)
                                                                return;

                                                            foreach (
                                                                DefaultNodeEditorViewModel viewModel in
                                                                    this.defaultNodeEditorViewModel.ParameterGroupViewModels)
                                                                viewModel.ParameterViewModels.ForEach(x => x.SetDefaultValue());
                                                        }));
        }

        public override string Name { get { return "Table"; } }

        /// <summary>
        /// Read after BuildGrid raises its change notice; it depends only on the configuration's
        /// setting for this group.
        /// </summary>
        public Visibility NodeGroupsComboBoxVisibility
        {
            get { return XmlConfigurationsProvider.EnableTableAsCombobox(defaultNodeEditorViewModel.ParameterGroup) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public ObservableCollection<SplitColumnGroupItem> SplitColumnGroupItems { get; set; }

        public SplitColumnGroupItem SelectedSplitColumnGroupItem
        {
            get { return selectedSplitColumnGroupItem; }
            // The value may not be null, since its ParameterGroupViewModels is read in both
            // branches.
            set {
                selectedSplitColumnGroupItem = value;
                // A one-group chunk is not shown in the grid: its only group becomes the view
                // model of DefaultNodeEditor, which BuildGrid creates before the first selection.
                if (splitColumnsNumber == 1)
                    DefaultNodeEditor.ViewModel = selectedSplitColumnGroupItem.ParameterGroupViewModels.First();
                else {
                    DataGrid.Columns.Clear();
                    // ItemsSource must be cleared first, because WPF throws on Items.Clear while
                    // ItemsSource is in use.
                    DataGrid.ItemsSource = null;
                    DataGrid.Items.Clear();
                    // The old cells are gone with the old rows, so their entries are dropped and
                    // the new cells get fresh LostFocus handlers.
                    dataGridCellsWithLostFocus.Clear();
                    BuildParametersAsRowsView(selectedSplitColumnGroupItem.ParameterGroupViewModels);
                }
            }
        }

        public ICommand SetToDefaultValuesCommand { get; set; }

        /// <summary>
        /// Both visibilities are set only for the TabsForColumns split view. Otherwise they keep
        /// Visible, which is the enum's zero value.
        /// </summary>
        public Visibility TableDataGridVisibility { get; set; }

        public Visibility DefaultNodeEditorVisibility { get; set; }

        /// <summary>
        /// Null until BuildGrid first runs. Once set, BuildGrid returns at once, so the layout is
        /// built a single time per instance.
        /// </summary>
        public ExtendedDataGrid DataGrid { get; set; }

        public Grid Grid { get; set; }

        public DefaultNodeEditorView DefaultNodeEditor { get; set; }

        /// <summary>
        /// Re-reads the editor values of every parameter in every group, whichever chunk is on
        /// screen.
        /// </summary>
        public override void Refresh() {
            foreach (DefaultNodeEditorViewModel parameterGroup in defaultNodeEditorViewModel.ParameterGroupViewModels)
                parameterGroup.ParameterViewModels.ForEach(x => x.UpdateValueEditor());
        }

        /// <summary>
        /// Each read creates a new view bound to this view model.
        /// </summary>
        public override Visual View
        {
            get { return new TableNodeEditorView(this); }
        }

        /// <summary>
        /// Any previous grid loses its key and selection handlers before the new grid gets them, so
        /// the old grid can no longer reach this view model.
        /// </summary>
        private void CreateNewDataGrid() {
            if (DataGrid != null) {
                DataGrid.KeyDown -= GridParameters_OnKeyDown;
                DataGrid.SelectedCellsChanged -= DataGridSelectedCellsChanged;
                DataGrid = null;
            }
            DataGrid = new ExtendedDataGrid();
            DataGrid.KeyDown += GridParameters_OnKeyDown;
            DataGrid.SelectedCellsChanged += DataGridSelectedCellsChanged;
        }

        public override void SetParameters(IEnumerable<IParameter> parameter) {
            base.SetParameters(parameter);
            // BeginInvoke queues BuildGrid behind the dispatcher's current work rather than
            // running it inside SetParameters. Once a grid exists, later calls change nothing.
            Host.VisualController.Dispatcher.BeginInvoke(new Action(BuildGrid)); // иначе таб отображает видимо старый контент при переключении на него
        }

        /// <summary>
        /// Ctrl+Shift+C copies the names of the selected rows, one per line. Parameter names come
        /// from parameter rows and group names from group rows. Two rows named A and B give "A", a
        /// line break, then "B".
        /// </summary>
        private static void GridParameters_OnKeyDown(object sender, KeyEventArgs e)
        {
            DataGrid grid = (DataGrid)sender;
            if (grid.SelectedItems.Count > 0 && e.Key == Key.C && e.KeyboardDevice.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                StringBuilder stringBuilder = new StringBuilder();

                // The first selected item's type picks which loop runs, since a grid holds one
                // kind of row item per layout.
                if (grid.SelectedItems[0] is ParameterRowItem)
                    foreach (ParameterRowItem item in grid.SelectedItems)
                    {
                        stringBuilder.Append(item.TableParameterHeader.ParameterViewModel.Name);
                        stringBuilder.AppendLine();
                    }

                if (grid.SelectedItems[0] is GroupRowItem)
                    foreach (GroupRowItem item in grid.SelectedItems)
                    {
                        stringBuilder.Append(item.TableGroupHeader.DefaultNodeEditorViewModel.ParameterGroup.Name);
                        stringBuilder.AppendLine();
                    }
                // Only the line break after the last name is trimmed.
                Clipboard.SetText(stringBuilder.ToString().TrimEnd('\r', '\n'));
            }
        }

        /// <summary>
        /// Needs at least one child group, because the column count is read from the first one.
        /// </summary>
        public void BuildGrid() {
            if (DataGrid != null)
                return;

            CreateNewDataGrid();

            // The row count is the number of child groups, and the column count is the parameter
            // count of the first child group.
            int rowsCount = defaultNodeEditorViewModel.ParameterGroup.ChildGroups.Count();
            int columnsCount = defaultNodeEditorViewModel.ParameterGroup.ChildGroups.First().Parameters.Count();
            switch (defaultNodeEditorViewModel.ParameterGroup.TableView)
            {
                case ETableView.Default:
                    // The larger count goes down the rows. Take 3 groups of 10 parameters: that
                    // gives 10 parameter rows and 3 group columns. Take 10 groups of 3 parameters:
                    // that gives 10 group rows and 3 parameter columns. A tie gives groups as
                    // rows.
                    if (columnsCount > rowsCount)
                    {
                        BuildParametersAsRowsView(defaultNodeEditorViewModel.ParameterGroupViewModels);
                    }
                    else
                    {
                        BuildParametersAsColumnsView();
                    }
                    break;
                case ETableView.ParametersAsColumns:
                    BuildParametersAsColumnsView();
                    break;
                case ETableView.Split:
                    // Without a chunk size there is nothing to split, so all groups become columns
                    // as in the rows view.
                    if (!defaultNodeEditorViewModel.ParameterGroup.SplitColumnsNumber.HasValue)
                        BuildParametersAsRowsView(defaultNodeEditorViewModel.ParameterGroupViewModels);
                    else {
                        ESplitColumnsView splitColumnsView = defaultNodeEditorViewModel.ParameterGroup.SplitColumnsView;
                        // The Default split view turns into tabs once the group count passes the
                        // configured maximum; otherwise all groups stay side by side in one grid.
                        if (splitColumnsView == ESplitColumnsView.Default)
                            splitColumnsView = defaultNodeEditorViewModel.ParameterGroupViewModels.Count > XmlConfigurationsProvider.BuildTableAsNodesMaxGroupsLength //линия ограничения таблицы
                                ? ESplitColumnsView.TabsForColumns
                                : ESplitColumnsView.ColumnsInColumns;
                        switch (splitColumnsView) {
                            case ESplitColumnsView.ColumnsInColumns:
                                BuildParametersAsRowsView(defaultNodeEditorViewModel.ParameterGroupViewModels);
                                break;
                            case ESplitColumnsView.TabsForColumns:
                                var groups = defaultNodeEditorViewModel.ParameterGroupViewModels;
                                // The chunk size also decides between the grid and
                                // DefaultNodeEditor, so both visibilities are set and announced
                                // before any chunk is selected.
                                splitColumnsNumber = defaultNodeEditorViewModel.ParameterGroup.SplitColumnsNumber.Value;
                                TableDataGridVisibility = splitColumnsNumber == 1 ? Visibility.Collapsed : Visibility.Visible;
                                DefaultNodeEditorVisibility = splitColumnsNumber == 1 ? Visibility.Visible : Visibility.Collapsed;
                                RaisePropertyChanged("TableDataGridVisibility");
                                RaisePropertyChanged("DefaultNodeEditorVisibility");

                                // Cuts the groups into chunks of the size given, labelled with the
                                // chunk's first group name and 1-based positions. With 7 groups in
                                // chunks of 3 the labels are "Name 1-3", "Name 4-6" and "Name 7",
                                // since the last end is capped at 7.
                                for (int i = 0; i < groups.Count; i += splitColumnsNumber) {
                                    int groupBegin = i + 1;
                                    int groupEnd = i + splitColumnsNumber;
                                    if (groups.Count < groupEnd)
                                        groupEnd = groups.Count;
                                    string colsNames = (groupBegin == groupEnd) ? String.Format("{0} {1}", groups[i].Name, groupBegin) : String.Format("{0} {1}-{2}", groups[i].Name, groupBegin, groupEnd);

                                    var columns = new List<DefaultNodeEditorViewModel>();
                                    // Positions past the last group are skipped, so the final
                                    // chunk may be shorter.
                                    for (int j = i; j < i + splitColumnsNumber; j++)
                                        if (groups.Count > j)
                                            columns.Add(groups[j]);

                                    SplitColumnGroupItems.Add(new SplitColumnGroupItem() { Name = colsNames, ParameterGroupViewModels = columns });
                                }

                                // DefaultNodeEditor must exist before the selection below, because
                                // the property setter assigns its ViewModel.
                                if (splitColumnsNumber == 1) {
                                    DefaultNodeEditor = new DefaultNodeEditorView();
                                    RaisePropertyChanged("DefaultNodeEditor");
                                }

                                // Goes through the property, so the first chunk is shown right
                                // away, in the grid or in DefaultNodeEditor.
                                SelectedSplitColumnGroupItem = SplitColumnGroupItems.FirstOrDefault();
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The change notices come after building, so bindings read the finished grid and the
            // current combo box visibility.
            RaisePropertyChanged("NodeGroupsComboBoxVisibility");
            RaisePropertyChanged("DataGrid");
        }

        /// <summary>
        /// Gives each newly selected cell's content element a single LostFocus handler. A cell is
        /// skipped when the element stored for it is the one it shows now, so an element created
        /// anew for the same cell gets its own handler.
        /// </summary>
        private void DataGridSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e) {
            if (e.AddedCells == null)
                return;
            foreach (DataGridCellInfo cellInfo in e.AddedCells) {
                // GetCellContent gives null when the row has no element, so such cells get no
                // handler.
                if (dataGridCellsWithLostFocus.ContainsKey(cellInfo) && dataGridCellsWithLostFocus[cellInfo] == cellInfo.Column.GetCellContent(cellInfo.Item))
                    continue;
                FrameworkElement element = cellInfo.Column.GetCellContent(cellInfo.Item);

                if (element == null)
                    continue;

                // The index is read once, here, and the handler keeps it along with cellInfo.
                var columnIndex = DataGrid.Columns.IndexOf(cellInfo.Column);
                // The row item is a ParameterRowItem in the rows view and a GroupRowItem in the
                // columns view. In both, Parameters is indexed by column in the same way the cell
                // templates bind.
                element.LostFocus += (se, ev) => {
                    var param = cellInfo.Item as ParameterRowItem;
                    if (param != null) {
                        var parameterRowItem = param;
                        // The column's place in Columns picks the parameter in the row; it is the
                        // binding index, which dragging columns into another order leaves alone.
                        parameterRowItem.Parameters[columnIndex].UpdateValueEditor();
                    } else {
                        var parameterRowItem = ((GroupRowItem)cellInfo.Item);
                        parameterRowItem.Parameters[columnIndex].UpdateValueEditor();
                    }
                };
                dataGridCellsWithLostFocus[cellInfo] = element;
            }
        }
        /// <summary>
        /// Makes one GroupRowItem per group and one column per parameter of the first group, where
        /// column i binds Parameters[i]. Every group is assumed to list its parameters in the first
        /// group's order. Row headers show each row item's TableGroupHeader.
        /// </summary>
        private void BuildParametersAsColumnsView()
        {
            DataTemplate rowHeaderTemplate = new DataTemplate();
            FrameworkElementFactory rowHeaderFactory = new FrameworkElementFactory(typeof(ContentControl));
            // The row header template has no data of its own, so it climbs to the enclosing
            // DataGridRowHeader and binds through that header's DataContext, the row item.
            Binding groupHeaderBinding = new Binding("DataContext.TableGroupHeader")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRowHeader), 1)
            };
            rowHeaderFactory.SetBinding(ContentControl.ContentProperty, groupHeaderBinding);
            rowHeaderTemplate.VisualTree = rowHeaderFactory;
            DataGrid.RowHeaderTemplate = rowHeaderTemplate;

            DataGrid.ItemsSource = defaultNodeEditorViewModel.ParameterGroupViewModels.Select(x => new GroupRowItem(x));
            int i = 0;
            foreach (ParameterViewModel parameter in defaultNodeEditorViewModel.ParameterGroupViewModels.First().ParameterViewModels)
            {
                DataGridTemplateColumn column = new DataGridTemplateColumn { Header = new TableParameterHeaderViewModel(parameter) };

                DataTemplate dataTemplate = new DataTemplate();
                FrameworkElementFactory factory = new FrameworkElementFactory(typeof(ContentControl));
                // The post-increment gives the first column Parameters[0], the second
                // Parameters[1], and so on.
                Binding parametersBinding = new Binding("Parameters[" + (i++).ToString() + "]");

                factory.SetBinding(ContentControl.ContentProperty, parametersBinding);
                dataTemplate.VisualTree = factory;
                column.CellTemplate = dataTemplate;

                DataGrid.Columns.Add(column);
            }
        }

        /// <summary>
        /// Makes one ParameterRowItem per parameter of the first group. Row i holds the i-th
        /// parameter of every group in order, so column j, bound to Parameters[j], shows group j's
        /// parameter. Every group needs at least as many parameters as the first, or the indexing
        /// throws.
        /// </summary>
        private void BuildParametersAsRowsView(List<DefaultNodeEditorViewModel> parameterGroups)
        {
            var groupStyle = DataGrid.GroupStyle;
            groupStyle.Add(new GroupStyle() {
                Panel = new ItemsPanelTemplate() {
                    VisualTree = new FrameworkElementFactory(typeof(DataGridRowsPresenter))
                    } //надо чтобы заголовки групп в строчках не прилепали к верху колонок
            });
            DataTemplate rowHeaderTemplate = new DataTemplate();
            FrameworkElementFactory rowHeaderFactory = new FrameworkElementFactory(typeof(ContentControl));
            Binding groupHeaderBinding = new Binding("DataContext.TableParameterHeader")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRowHeader), 1),
            };
            rowHeaderFactory.SetBinding(ContentControl.ContentProperty, groupHeaderBinding);
            rowHeaderTemplate.VisualTree = rowHeaderFactory;
            DataGrid.RowHeaderTemplate = rowHeaderTemplate;

            List<ParameterRowItem> collection = new List<ParameterRowItem>();
            DefaultNodeEditorViewModel defaultNodeEditorViewModel = parameterGroups.First();
            for (int i = 0; i < defaultNodeEditorViewModel.ParameterViewModels.Count; i++)
            {
                // The row item, and so its header, is built from the first group's parameter; the
                // loop below then appends each group's parameter at that position, the first
                // group's included.
                ParameterRowItem parameterRowItem = new ParameterRowItem(defaultNodeEditorViewModel.ParameterViewModels[i]);
                collection.Add(parameterRowItem);

                foreach (DefaultNodeEditorViewModel viewModel in parameterGroups)
                    parameterRowItem.Parameters.Add(viewModel.ParameterViewModels[i]);
            }

            int j = 0;
            foreach (DefaultNodeEditorViewModel viewModel in parameterGroups)
            {
                DataGridTemplateColumn column = new DataGridTemplateColumn { Header = new TableGroupHeaderViewModel(viewModel) };

                DataTemplate dataTemplate = new DataTemplate();
                FrameworkElementFactory factory = new FrameworkElementFactory(typeof(ContentControl));
                Binding parametersBinding = new Binding("Parameters[" + (j++).ToString() + "]");
                factory.SetBinding(ContentControl.ContentProperty, parametersBinding);
                dataTemplate.VisualTree = factory;
                column.CellTemplate = dataTemplate;

                // A configured column width applies to every group column; otherwise the grid's
                // default width is used.
                if (this.defaultNodeEditorViewModel.ParameterGroup.ColumnWidth.HasValue)
                    column.Width = new DataGridLength(this.defaultNodeEditorViewModel.ParameterGroup.ColumnWidth.Value);

                DataGrid.Columns.Add(column);
            }

            // The default collection view is used here so grouping by GroupName can be added to it
            // below.
            CollectionView collectionView = (CollectionView)CollectionViewSource.GetDefaultView(collection);
            DataGrid.ItemsSource = collectionView;

            // Rows are grouped only if at least one of the first group's parameters, which the
            // rows are built from, has a GroupName.
            if (defaultNodeEditorViewModel.ParameterViewModels.Exists(x => !string.IsNullOrEmpty(x.GroupName)))
                collectionView.GroupDescriptions?.Add(new PropertyGroupDescription("GroupName"));
        }
    }
}
