using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
    /// <summary>
    /// A communicator the layout can be used with, and its "Key=Value;..." settings.
    /// </summary>
    public class XmlCommunicationInfo : ICommunicationInfo
    {
        public string CommunicatorName { get; set; }

        public string Settings { get; set; }
    }
}
