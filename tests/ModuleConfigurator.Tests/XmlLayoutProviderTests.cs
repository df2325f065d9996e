/*
 * Reads module layouts from XML with the provider's schema and parsers, then checks the result
 * from end to end. The checks cover the parameter tree, data types and value conversion, firmware
 * filtering, the version comparer, saving and report groups, and PDF report output. Most tests
 * start from the sample layout file and some alter its text before reading. The Read helper
 * gathers schema messages and parser exceptions into one error list, so a test can assert either
 * that the file is clean or that a specific error was raised.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using ModuleConfigurator.ConfigurationFirmwareVersionsComparer;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.XmlModuleConfigurationsProvider;
using ModuleConfigurator.XmlModuleConfigurationsProvider.Entities;
using ModuleConfigurator.XmlModuleConfigurationsProviderDataTypes.DataTypes;
using UglyToad.PdfPig;
using Xunit;
using Resources = ModuleConfigurator.XmlModuleConfigurationsProvider.Properties.Resources;

namespace ModuleConfigurator.Tests
{
    public class XmlLayoutProviderTests
    {
        /// <summary>
        /// The sample file is looked up next to the test binaries, so it must be copied into the
        /// output's Configs folder.
        /// </summary>
        private static readonly string SamplePath = Path.Combine(AppContext.BaseDirectory, "Configs", "SampleModule.xml");

        /// <summary>
        /// Reads a layout with the schema and the parser calls of XmlConfigurationsProvider.GetModuleLayout's loop
        /// (the provider itself is windows only); schema messages and the exception go to errors.
        /// </summary>
        internal static ModuleConfiguration Read(string text, List<string> errors)
        {
            // Validating against the schema reports problems through the handler below instead of
            // stopping the read.
            var settings = new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true, ValidationType = ValidationType.Schema };
            // The namespace must equal the xmlns of the layout files, or their elements would not
            // be validated against this schema.
            settings.Schemas.Add("http://tempuri.org/ModuleTuningLayout.xsd", Path.Combine(AppContext.BaseDirectory, XmlConstants.XsdSchemaFilePath));
            settings.ValidationEventHandler += (s, e) => errors.Add(e.Message);
            var configuration = new ModuleConfiguration();
            try
            {
                using var reader = XmlReader.Create(new StringReader(text), settings);
                while (reader.Read())
                {
                    // Only start elements are dispatched. Each section parser reads on from the
                    // reader's position, so the loop continues after whatever that parser
                    // consumed.
                    if (!reader.IsStartElement()) continue;
                    switch (reader.Name)
                    {
                        case "ModuleLayout":
                            configuration.InternalModuleInfo.Name = reader.GetAttribute("Model");
                            configuration.InternalModuleNumberTagName = reader.GetAttribute("ModuleNumberTagName");
                            break;
                        case "FirmWareVersions": XmlConfigurationParser.ParseFirmWareVersions(reader, configuration); break;
                        case "DataTypes": XmlConfigurationParser.ParseDataTypes(reader, configuration); break;
                        case "ParameterFormats": XmlConfigurationParser.ParseParameterFormats(reader, configuration); break;
                        // The top-level category fills the configuration's own root group before
                        // its contents are parsed into it.
                        case "PropertyCategory":
                            configuration.InternalParameterGroup.Name = reader.GetAttribute("Title");
                            configuration.InternalParameterGroup.Tag = reader.GetAttribute("Tag");
                            configuration.InternalParameterGroup.FirmWareAvailabilityChecker = new AvailabilityChecker(reader.GetAttribute("FirmWareVisibility"));
                            XmlConfigurationParser.ParsePropertyCategory(reader, configuration, configuration.InternalParameterGroup);
                            break;
                        case "SavingGroups": XmlConfigurationParser.ParseSavingGroups(reader, configuration); break;
                        case "ReportLayout": XmlConfigurationParser.ParseReportLayout(reader, configuration); break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A parser exception stops reading but keeps what was parsed so far, so callers
                // can assert on the message.
                errors.Add(ex.Message);
            }
            return configuration;
        }

        private static ModuleConfiguration ReadSample()
        {
            var errors = new List<string>();
            var configuration = Read(File.ReadAllText(SamplePath), errors);
            // The sample must read without any schema or parser error.
            Assert.Empty(errors);
            return configuration;
        }

        private static IParameter Parameter(IModuleLayout layout, string tag) =>
            layout.ParametersGroup.GetAllParametersFromParameterGroup().SingleOrDefault(x => x.Tag == tag);

        [Fact]
        public void SampleLayoutReadsAsTheFileSays()
        {
            var layout = ReadSample();
            // The sample file carries no valid signature for the bundled public key.
            Assert.False(XmlSignChecker.CheckXmlSign(Resources.PublicKey, SamplePath));

            var root = layout.ParametersGroup;
            Assert.Equal(new[] { "Information", "Settings", "Alarm logic", "Measurements" }, root.ChildGroups.Select(x => x.Name));
            var info = root.ChildGroups.First();
            Assert.Equal(new[] { "ModuleNumber", "FirmwareVersion", "DeviceName" }, info.Parameters.Select(x => x.Tag));
            // The parameter named by ModuleNumberTagName is the same object as the first parameter
            // of the Information group.
            Assert.Same(layout.ModuleNumberParameter, info.Parameters.First());
            Assert.Equal(16, Parameter(layout, "DeviceName").Register.Size);
            Assert.Equal(ERegisterAccessMode.ReadOnly, Parameter(layout, "FirmwareVersion").Register.AccessMode);
            Assert.Equal("LogicOffUser", layout.AlarmLogicParameter.Tag);
            Assert.Equal(new[] { "1.0", "1.1" }, layout.FirmwareVersions.Select(x => x.Title));

            var channel = root.FindParameterGroupByTagPath(new[] { "Root", "Settings", "Channel" }, 0);
            Assert.Equal(0x20, channel.Address);
            // Parameters keep the file's order, not address order, so 0x28 comes before 0x24.
            Assert.Equal(new[] { 0x20, 0x22, 0x28, 0x24, 0x26 }, channel.Parameters.Select(x => x.Register.Address));
            Assert.Equal("Alarms", Parameter(layout, "AlarmOnOverheat").SeparatorGroupName);
            Assert.Equal("°C", Parameter(layout, "TempLimit").Format.UnitMeasure);
            Assert.Equal(0.1, layout.FormatMeasures["Temperature"].Coeff_A);
            // The lookup finds "Mode" when given "mode", so the tag is matched without regard to
            // case.
            Assert.Same(Parameter(layout, "Mode"), root.FindParameterByTagAndAddress("mode", 0x22));
            // Array items take their index into the tag and advance the address by 4, from 0x30 to
            // 0x3C.
            Assert.Equal(new[] { "Threshold1@30", "Threshold2@34", "Threshold3@38", "Threshold4@3C" },
                root.FindParameterGroupByTagPath(new[] { "Root", "Settings", "Thresholds" }, 0).Parameters.Select(x => x.Tag + "@" + x.Register.Address.ToString("X")));
            // Addresses are written as 0x followed by four hex digits.
            Assert.Equal("0x0028", XmlConfigurationParser.GetAddressAsString(Parameter(layout, "Hysteresis").Register));

            Assert.IsType<UnionDataType>(layout.DataTypes["FaultMask"]);
            Assert.Equal(32, layout.DataTypes["LogicRule"].GetByteLength());
            Assert.Equal("MK32CellLogicRule", layout.DataTypes["LogicRule"].CellTypeName);

            var table = root.FindParameterGroupByTagPath(new[] { "Root", "Measurements", "Channels" }, 0);
            Assert.Equal(new[] { "Ch1", "Ch2" }, table.ChildGroups.Select(x => x.Tag));
            // A table cell is found by one key made of the row tag, column tag and address.
            var voltage = root.FindParameterByTagAndAddress("Ch2.Voltage0092");
            Assert.True(voltage.IsRefreshing);

            // Commands are listed by tag, and the lock and unlock commands share address 0x40 with
            // the alarm logic parameter.
            Assert.Equal(new[] { "LockAlarm:40", "SaveToFlash:70", "UnlockAlarm:40" },
                layout.ModuleCommands.Select(x => x.Tag + ":" + x.Register.Address.ToString("X")));
            Assert.Equal(0x40, layout.AlarmLogicParameter.Register.Address);
            var command = layout.ModuleCommands.Single(x => x.Tag == "SaveToFlash");
            // The command code 10 is kept as a ushort and also written to the register
            // little-endian as 0x0A,0x00.
            Assert.Equal(("SaveToFlash", 0x70, (object)(ushort)10), (command.Tag, command.Register.Address, command.Code));
            Assert.Equal(new byte[] { 0x0A, 0 }, command.Register.Content);
            Assert.Same(command, root.FindParameterGroupByTagPath(new[] { "Root", "Settings" }, 0).Commands.Single());

            // A saving group lists tag paths that start at Root.
            Assert.Equal(new[] { "Settings:Root.Info,Root.Settings", "Alarm logic:Root.Logic" },
                layout.SavingGroups.Select(x => x.Name + ":" + string.Join(",", x.TagPaths)));
            Assert.Equal(new[] { "Information", "Settings" }, layout.ReportGroups.Select(x => x.Name));
        }

        [Fact]
        public void ScaledValueGoesIntoRegisterBytesAndBack()
        {
            var parameter = Parameter(ReadSample(), "TempLimit");
            // The text is built in the current culture so that its decimal separator matches the
            // one the parser expects.
            var value = parameter.DataType.Parse(25.5.ToString(CultureInfo.CurrentCulture), parameter.Format);
            // The Temperature format maps 25.5 to the raw word 655.
            Assert.Equal((ushort)655, value);
            parameter.DataType.CommitValue(value, parameter.Register.Content, 0);
            // 655 is 0x028F, stored little-endian.
            Assert.Equal(new byte[] { 0x8F, 0x02 }, parameter.Register.Content);

            // The block starts two bytes before the register at 0x20, so its last two bytes
            // 0x90,0x02 land in it and read as 0x0290, which is 656.
            parameter.Register.CopyToContent(0x1E, new byte[] { 0, 0, 0x90, 0x02 }, true);
            Assert.Equal((ushort)656, parameter.ModuleValue);
            Assert.Equal(25.6.ToString("0.0", CultureInfo.CurrentCulture), parameter.DataType.ConvertToString(parameter.ModuleValue, parameter.Format));
            // A text the type or format rejects makes TryParse return false rather than throw.
            Assert.False(parameter.DataType.TryParse("7000", parameter.Format, out _));
        }

        [Fact]
        public void TypesOfOtherValuesTellThemselvesApartAndA64BitNumberReadsWhole()
        {
            // Paste compares the texts before it writes a copied value into a parameter.
            var types = ReadSample().DataTypes;
            // Pasting relies on ToString, so different types must produce different texts and
            // equal types the same text.
            Assert.NotEqual(types["Word"].ToString(), types["Real"].ToString());
            Assert.NotEqual(types["LogicRule"].ToString(), new ArrayDataType(EBaseType.Byte, 16, null).ToString());
            Assert.Equal(types["Word"].ToString(), new DataType(EBaseType.Ushort).ToString());

            var wide = new DataType(EBaseType.Byte64);
            // 2^53+1 is the first integer a double cannot hold, so a round trip through double
            // would fail for it.
            foreach (var value in new[] { ulong.MaxValue, (1UL << 53) + 1 })
                Assert.Equal(value, wide.Parse(wide.ConvertToString(value, null), null));
        }

        [Fact]
        public void EnumBitFieldIsSetInsideTheWordWithoutTouchingOtherBits()
        {
            var type = Parameter(ReadSample(), "AlarmOnOverheat").DataType;
            var content = new byte[] { 0x01, 0x80 };
            // Parsing ignores case. Setting the field raises only bit 3, turning 0x01 into 0x09,
            // and the 0x80 in the high byte stays.
            type.CommitValue(type.Parse("yes", null), content, 0);
            Assert.Equal(new byte[] { 0x09, 0x80 }, content);
            Assert.Equal("Yes", type.ConvertToString(type.FetchValue(content, 0), null));
            // Writing 0 clears just that bit again.
            type.CommitValue((ushort)0, content, 0);
            Assert.Equal(new byte[] { 0x01, 0x80 }, content);
        }

        [Fact]
        public void UnionFieldsKeepTheirOrderAndReplaceOnlyTheirBits()
        {
            var union = (UnionDataType)ReadSample().DataTypes["FaultMask"];
            Assert.Equal(new[] { "Overheat", "Short circuit", "Sensor open", "Sensor shorted" }, union.Keys);
            var sensor = union.Values.Last();
            // The last field occupies bit 5, so adding 1 to 0x13 gives 0x33.
            var word = sensor.IntroduceValue((ushort)1, (ushort)0x0013);
            Assert.Equal((ushort)0x0033, word);
            Assert.Equal("Sensor shorted", sensor.ConvertToString(sensor.ExtractValue(word), null));
            // The first field reads bit 0, which is still set.
            Assert.Equal((ushort)1, union.Values.First().ExtractValue(word));
        }

        [Fact]
        public void LogicRuleArrayParsesFromSpaceSeparatedHexBytes()
        {
            var type = ReadSample().DataTypes["LogicRule"];
            // The text has 32 bytes in all, written as one-digit and two-digit hex with a trailing
            // space.
            var text = "A 1B 0 F8 " + string.Join(" ", Enumerable.Repeat("0", 28)) + " ";
            var value = (byte[])type.Parse(text, null);
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0, 0xF8 }, value.Take(4));
            var content = new byte[32];
            type.CommitValue(value, content, 0);
            Assert.True(type.IsEqualsValues(value, type.FetchValue(content, 0)));
            // Output is two-digit uppercase hex separated by spaces.
            Assert.StartsWith("0A 1B 00 F8 00", type.ConvertToString(value, null));
            // Two bytes are too few for a 32-byte array, so parsing fails.
            Assert.False(type.TryParse("0A 1B", null, out _));
        }

        [Fact]
        public void FirmwareFilterKeepsWhatTheVersionMaySeeAndSwitchingBackRestoresIt()
        {
            var layout = ReadSample();
            var v100 = layout.FirmwareVersions.First();
            var v110 = layout.FirmwareVersions.Last();
            // The "Mode" type is taken from the unfiltered layout, yet its output changes with
            // each filter call, so filtering changes data types shared with the source layout.
            var mode = layout.DataTypes["Mode"];

            var old = layout.FilterByFirmwareVersion(v100);
            Assert.Null(Parameter(old, "FaultMask"));
            Assert.NotNull(Parameter(old, "Hysteresis"));
            Assert.DoesNotContain(old.ParametersGroup.ChildGroups, x => x.Tag == "Logic");
            Assert.Equal("2", mode.ConvertToString((ushort)2, null));
            // Version 1.0 has no "Auto" name for value 2, so the raw number is shown and "Auto"
            // does not parse.
            Assert.False(mode.TryParse("Auto", null, out _));

            var current = layout.FilterByFirmwareVersion(v110);
            Assert.NotNull(Parameter(current, "FaultMask"));
            Assert.Null(Parameter(current, "Hysteresis"));
            Assert.Equal("Auto", mode.ConvertToString((ushort)2, null));
            Assert.Equal(new[] { "Information", "Settings" }, current.ReportGroups.Select(x => x.Name));
        }

        [Fact]
        public void RootUnavailableInTheVersionFiltersToAnEmptyLayout()
        {
            var errors = new List<string>();
            // Adding the visibility attribute to the root category makes the whole tree
            // unavailable in version 1.0.
            var layout = Read(File.ReadAllText(SamplePath).Replace("Tag=\"Root\" TableView", "Tag=\"Root\" FirmWareVisibility=\"110-\" TableView"), errors);
            Assert.Empty(errors);

            var old = layout.FilterByFirmwareVersion(layout.FirmwareVersions.First());
            Assert.Empty(old.ParametersGroup.GetAllParametersFromParameterGroup());
        }

        [Fact]
        public void ComparerListsNewOldAndChangedParameters()
        {
            var layout = ReadSample();
            var comparer = new FirmwareVersionsComparer();
            comparer.SetConfiguration(layout);
            var result = comparer.Compare(layout.FirmwareVersions.First(), layout.FirmwareVersions.Last());
            // Results are compared in order: FaultMask, LogicOffUser and LogicRule are new in 1.1,
            // Hysteresis is gone and Mode has changed.
            Assert.Equal(new[] { "FaultMask", "LogicOffUser", "LogicRule" }, result.NewParameters.Select(x => x.Tag));
            Assert.Equal(new[] { "Hysteresis" }, result.OldParameters.Select(x => x.Tag));
            Assert.Equal(new[] { "Mode" }, result.ChangedParameters.Select(x => x.Tag));
            Assert.Equal(new[] { "UnlockAlarm", "LockAlarm" }, result.NewCommands.Select(x => x.Tag));
        }

        [Fact]
        public void ReportIsAPdfOfTheReportGroups()
        {
            var layout = ReadSample();
            Parameter(layout, "TempLimit").CurrentValue = (ushort)655;
            Parameter(layout, "Mode").CurrentValue = (ushort)1;
            var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            try
            {
                // Generate returns at once with a state object that the background work later
                // marks as succeeded or failed.
                var state = new XmlModuleConfigurationsProvider.ReportGenerator.ReportGenerator(fileName).Generate(layout, layout.ReportGroups);
                // The test polls for up to 60 seconds and fails if neither flag is set by then.
                Assert.True(SpinWait.SpinUntil(() => state.IsSuccess || state.IsError, 60000));
                Assert.True(state.IsSuccess, state.ErrorMessage);

                using var document = PdfDocument.Open(fileName);
                var text = string.Join(" ", document.GetPages().Select(x => string.Join(" ", x.GetWords().Select(w => w.Text))));
                // Text is compared word by word, because the PDF words split "Module number" and
                // keep the comma after "limit".
                foreach (var expected in new[] { "Information", "Module", "number", "Temperature", "limit,", "°C", 25.5.ToString("0.0", CultureInfo.CurrentCulture), "On" })
                    Assert.Contains(expected, text.Split(' '));
            }
            finally
            {
                // The temporary file is removed even when an assertion fails.
                File.Delete(fileName);
            }
        }

        [Fact]
        public void SchemaErrorIsReportedAndParsingGoesOn()
        {
            var errors = new List<string>();
            // The schema has no Colour attribute, so validation reports it.
            var layout = Read(File.ReadAllText(SamplePath).Replace("Format=\"Temperature\"", "Format=\"Temperature\" Colour=\"red\""), errors);
            // Exactly one message is expected, and reading still finishes with the format
            // attached.
            Assert.Contains("Colour", Assert.Single(errors));
            Assert.NotNull(Parameter(layout, "TempLimit").Format);
        }

        [Fact]
        public void UndeclaredTypeGivesTheParsersError()
        {
            var errors = new List<string>();
            Read(File.ReadAllText(SamplePath).Replace("Type=\"SignedWord\"", "Type=\"Missing\""), errors);
            // An unknown type name surfaces as the parser's exception message and is the only
            // error.
            Assert.Equal("Тип данных 'Missing' не объявлен", Assert.Single(errors));
        }

        [Fact]
        public void InvisibleArrayItemKeepsTheRestOfTheFile()
        {
            var errors = new List<string>();
            // The search text includes the file's exact line break and indentation, and the item's
            // attributes must be the first on the Item element for it to match.
            var layout = Read(File.ReadAllText(SamplePath).Replace("<Item Visible=\"true\" Refresh=\"false\" ImmediateWrite=\"false\" PrivateWriteAccess=\"false\">\n          <Name>Threshold",
                "<Item Visible=\"false\" Refresh=\"false\" ImmediateWrite=\"false\" PrivateWriteAccess=\"false\">\n          <Name>Threshold"), errors);
            Assert.Empty(errors);
            Assert.Null(Parameter(layout, "Threshold1"));
            // Hiding the item does not stop the commands and report groups later in the file from
            // being read.
            Assert.Equal(3, layout.ModuleCommands.Count());
            Assert.Equal(2, layout.ReportGroups.Count());
        }

        [Fact]
        public void CopiesOfArrayItemsTableColumnsAndStructsKeepWhatTheTemplateSays()
        {
            const string item = "<Item Visible=\"true\" Refresh=\"false\" ImmediateWrite=\"false\" PrivateWriteAccess=\"{0}\"><Name>{1}</Name><Tag>{1}</Tag>"
                                + "<Register Address=\"00\" AccessMode=\"ReadWrite\" Type=\"Word\" /><Description>Text</Description></Item>";
            string Item(string tag, bool isPrivate = false) => string.Format(item, isPrivate ? "true" : "false", tag);
            // The Service category sets PrivateWriteAccess to true while most items set it to
            // false. The layout holds two plain array items, a two-column table, and two struct
            // arrays.
            var text = "<ModuleLayout xmlns=\"http://tempuri.org/ModuleTuningLayout.xsd\" Model=\"M\" ModuleNumberTagName=\"N\" Address=\"01\">"
                + "<Version>1</Version><Description>D</Description><DataTypes><DataType Name=\"Word\" BaseType=\"Ushort\" /></DataTypes>"
                + "<PropertyCategory Tag=\"Root\" TableView=\"Auto\" SplitColumnsView=\"Auto\">"
                + "<PropertyCategory Title=\"Service\" Tag=\"Service\" SkipGlobalCommands=\"false\" DisplayMode=\"All\" TableView=\"Auto\" SplitColumnsView=\"Auto\""
                + " PCVisible=\"true\" PrivateWriteAccess=\"true\" PrivateVisibleOnly=\"false\" Refresh=\"false\">"
                + "<PropertyArray Length=\"2\" StartIndex=\"1\" Step=\"1\">" + Item("A{0}", true) + "</PropertyArray>"
                + "<PropertyTable Title=\"T\" Tag=\"T\" TableView=\"Auto\" SplitColumnsView=\"Auto\" Refresh=\"false\">"
                + "<Column ColumnName=\"1\" Tag=\"C1\" Address=\"10\" /><Column ColumnName=\"2\" Tag=\"C2\" Address=\"12\" />"
                + "<StructItem TableView=\"Auto\">" + Item("Cell") + "</StructItem></PropertyTable>"
                + "<PropertyArray Title=\"S\" Tag=\"S\" Length=\"2\" StartIndex=\"1\" Step=\"1\">"
                + "<StructItem Title=\"S{0}\" Tag=\"S{0}\" Address=\"20\" Length=\"2\" TableView=\"Auto\">" + Item("B") + "</StructItem></PropertyArray>"
                + "<PropertyArray Length=\"2\" StartIndex=\"1\" Step=\"1\">"
                + "<StructItem Address=\"30\" Length=\"2\" TableView=\"Auto\">" + Item("U{0}") + "</StructItem></PropertyArray>"
                + "</PropertyCategory></PropertyCategory></ModuleLayout>";
            var errors = new List<string>();
            var parameters = Read(text, errors).ParametersGroup.GetAllParametersFromParameterGroup();
            Assert.Empty(errors);

            // 8 copies in all: A1 and A2, a Cell for each of the two columns, B in S1 and S2, and
            // U1 and U2.
            Assert.Equal(8, parameters.Count);
            // Every copy ends up with private write access from the category, even items that set
            // it to false themselves.
            Assert.Empty(parameters.Where(x => !x.IsPrivateWriteAccess).Select(x => x.Tag));
            Assert.Empty(parameters.Where(x => x.Description != "Text").Select(x => x.Tag));
        }
    }
}
