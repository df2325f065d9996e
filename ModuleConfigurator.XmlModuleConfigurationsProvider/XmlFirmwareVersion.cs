using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
    /// <summary>
    /// A firmware version of the layout: its number, e.g. 205, and the title shown for it.
    /// </summary>
    public class XmlFirmwareVersion : IVersion
    {
        public XmlFirmwareVersion(string title, ushort number)
        {
            Title = title;
            Version = number;
        }

        public string Title { get; }

        public double Version { get; }
    }
}
