using System.IO;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
    public static class XmlConstants
    {
        /// <summary>
        /// The layout schema, relative to the provider's folder.
        /// </summary>
        public static readonly string XsdSchemaFilePath = Path.Combine("Configs", "ModuleTuningLayout.xsd");

        /// <summary>
        /// Layout addresses are byte offsets: a module register (16-bit word) number is the
        /// address divided by 2.
        /// </summary>
        public const int AddressMultiplicator = 2;
    }
}
