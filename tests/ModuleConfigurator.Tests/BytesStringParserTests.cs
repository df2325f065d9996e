using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Storage;
using ModuleConfigurator.XmlModuleConfigurationsProviderDataTypes.DataTypes;
using Xunit;

namespace ModuleConfigurator.Tests
{
    /// <summary>
    /// Settings-file values as XmlConfigurationsStorage saves and loads them (BytesStringParser of the
    /// program, compiled in here by a link since the program is windows only).
    /// </summary>
    public class BytesStringParserTests
    {
        /// <summary>
        /// Saves a value of the data type and loads it back as the storage does, then writes it to
        /// register bytes.
        /// </summary>
        private static byte[] SaveLoadAndCommit(IDataType dataType, object value)
        {
            var text = BytesStringParser.GetStringFromValueByType(dataType.BaseType, value);
            var loaded = BytesStringParser.GetValueFromString(dataType.BaseType, text, dataType is ArrayDataType);
            var data = new byte[dataType.GetByteLength()];
            dataType.CommitValue(loaded, data, 0);
            return data;
        }

        [Fact]
        public void OneByteArrayLoadsBackAsArrayAndSingleByteAsByte()
        {
            Assert.Equal(new byte[] { 0xA5 }, SaveLoadAndCommit(new ArrayDataType(EBaseType.Byte, 1, null), new byte[] { 0xA5 }));
            Assert.IsType<byte>(BytesStringParser.GetValueFromString(EBaseType.Byte, BytesStringParser.GetStringFromValueByType(EBaseType.Byte, (byte)7)));
        }

        [Fact]
        public void Byte64ValueIsSavedAndLoaded()
        {
            Assert.Equal(new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 }, SaveLoadAndCommit(new DataType(EBaseType.Byte64), 0x0102030405060708UL));
        }
    }
}
