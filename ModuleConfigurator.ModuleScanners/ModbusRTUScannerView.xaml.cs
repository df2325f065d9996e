/*
 * A WPF control that keeps the scanner it was built for as ViewModel and refreshes that scanner's
 * serial port list each time the combo box drop-down opens.
 */
using System.Windows.Controls;

namespace ModuleConfigurator.ModuleScanners
{
	/// <summary>
	/// Interaction logic for ModbusRTUScannerView.xaml
	/// </summary>
	public partial class ModbusRTUScannerView : UserControl
	{
		public ModbusScannerBase ViewModel { get; }

		public ModbusRTUScannerView(ModbusScannerBase model)
		{
			ViewModel = model;

			InitializeComponent();
		}

		private void ComboBox_OnDropDownOpened(object sender, System.EventArgs e)
		{
			ViewModel.UpdateComPortNames();
		}
	}
}
