/*
 * Wraps a ParameterAnalysisViewModel handed in at construction and exposes it through a public
 * property that callers can later replace.
 */
namespace ModuleConfigurator.ViewModel
{
    public class ParameterAnalysisConnectionTools
    {
        /* #################################################################
         * Public Members
         */

        public ParameterAnalysisConnectionTools(ParameterAnalysisViewModel parameterAnalysisViewModel)
        {
            // save the viewModel
            this.ParameterAnalysisViewModel = parameterAnalysisViewModel;
        }

        /// <summary>
        /// Holds whatever the constructor received, including null, since the constructor doesn't
        /// check it.
        /// </summary>
        public ParameterAnalysisViewModel ParameterAnalysisViewModel
        {
            get;
            set;
        }
    }
}
