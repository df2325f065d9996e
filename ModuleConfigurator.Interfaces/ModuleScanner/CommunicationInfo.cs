namespace ModuleConfigurator.Interfaces.ModuleScanner
{
	/// <summary>
	/// Класс, описывающий информацию о достижении связи с модулем.
	/// </summary>
	public class CommunicationInfo : Configurations.ICommunicationInfo
	{
		/// <summary>
		/// Settings is a semicolon-separated list of Name=Value pairs applied to the communicator.
		/// </summary>
		public string CommunicatorName { get; set; }

		public string Settings { get; set; }
	}
}
