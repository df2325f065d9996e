/*
 * Resource dictionary code-behind whose constructor only loads its XAML markup.
 */
using System.Windows;

namespace ModuleConfigurator.View
{
    public partial class ParameterAnalysisView : ResourceDictionary
    {
        public ParameterAnalysisView()
        {
            InitializeComponent();
        }
     }
}
