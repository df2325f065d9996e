using ModuleConfigurator.Interfaces;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
    /// <summary>
    /// A Separator of the layout: the header that the parameters after it are grouped under.
    /// </summary>
    public class Separator
    {
        public string GroupName { get; set; }

        public IAvailabilityChecker FirmWareAvailabilityChecker { get; set; }
    }
}
