namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
	/// <summary>
	/// The part of the provider that the layout's firmware filter uses; it builds for every target.
	/// </summary>
	public partial class XmlConfigurationsProvider
	{
		/// <summary>
		/// Sets RowNumber to the number of reporting parameters in each group, and sets each
		/// child's LevelNumber to its parent's LevelNumber plus 1.
		/// </summary>
		public static void CountCharacters(XmlParameterGroup parametersGroup)
		{
			parametersGroup.RowNumber = 0;
			foreach (var param in parametersGroup.Parameters)
			{
				// The cast assumes that every parameter is an XmlParameter.
				var xmlParam = (XmlParameter)param;
				if (xmlParam.IsReporting)
					parametersGroup.RowNumber++;
			}

			foreach (var parameterGroup in parametersGroup.InternalChildGroups)
			{
				parameterGroup.LevelNumber = parametersGroup.LevelNumber + 1;
				CountCharacters(parameterGroup);
			}
		}
	}
}
