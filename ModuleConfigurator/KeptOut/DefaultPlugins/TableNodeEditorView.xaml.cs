/*
 * Code-behind of the table editor control: it stores the given view model in ViewModel before
 * InitializeComponent builds the XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using ModuleConfigurator.ViewModel;

namespace ModuleConfigurator.DefaultPlugins
{
	/// <summary>
	/// Логика взаимодействия для TableNodeEditorView.xaml
	/// </summary>
	public partial class TableNodeEditorView : UserControl
	{
		public TableNodeEditorView(TableNodeEditorViewModel viewModel)
		{
			ViewModel = viewModel;

			InitializeComponent();
		}

		public TableNodeEditorViewModel ViewModel { get; set; }
	}
}
