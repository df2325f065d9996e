using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ModuleConfigurator.Plugins.MK32.MK32CellLogicRuleEditor
{
    /// <summary>
    /// The editor's template; a ResourceDictionary returned by GetResourceDictionary.
    /// </summary>
    public partial class MK32CellLogicRuleEditorView : ResourceDictionary
    {
        public MK32CellLogicRuleEditorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Enter writes the formula back to the parameter; an invalid formula is not written and
        /// its offending token is selected instead.
        /// </summary>
        private void Formula_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;
            var textBox = (TextBox)sender;
            var viewModel = (MK32CellLogicRuleEditorViewModel)textBox.Tag;
            if (!viewModel.IsValidFormula)
                textBox.Select(viewModel.SelectionInvalidTextStartIndex, viewModel.SelectionInvalidTextLength);
            viewModel.UpdateParameterValue();
        }
    }
}
