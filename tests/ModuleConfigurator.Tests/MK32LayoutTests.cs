/*
 * Checks each shipped MK32 layout file against the tags and the tag-and-address keys that its
 * measurement browser reads. Each file is aggregated with its includes and read by the XML layout
 * reader of XmlLayoutProviderTests, with errors collected. The browser's group is then found by
 * its GUI plugin name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.XmlModuleConfigurationsProvider;
using Xunit;

namespace ModuleConfigurator.Tests
{
    public class MK32LayoutTests
    {
        /// <summary>
        /// The measurement results browser (windows only) reads the parameters of the group that names it by
        /// tag and the layout's by tag and 4-digit hex address, with the keys its loops build (repeated here); a
        /// missing one ends in a NullReferenceException, a lamp that prints neither 0 nor 1 stays blank.
        /// </summary>
        [Fact]
        public void ShippedMK32LayoutsHoldWhatTheirBrowsersRead()
        {
            foreach (var (file, browser) in new[] { ("MK32.xml", "MK32Browser"), ("MK32_Gte1.7.xml", "MK32Browser_Gte1.7") })
            {
                var errors = new List<string>();
                var layout = XmlLayoutProviderTests.Read(ConfigurationFileIncludeAggregator.Aggregate(Path.Combine(AppContext.BaseDirectory, "Configs", file)), errors);
                Assert.Empty(errors);

                var channels = Enumerable.Range(1, 4);
                // The lamp tags are three per channel for four channels, fourteen outputs, three
                // single flags and two latch tags for each of eight jumps, 45 in all; the 20 value
                // tags are five per channel.
                var lamps = channels.SelectMany(n => new[] { "OffMode", "ErrorSenseHigh", "ErrorSenseLow" }.Select(x => $"Channel{n}_{x}"))
                    .Concat(Enumerable.Range(1, 14).Select(n => "Out_" + n)).Concat(new[] { "WarState", "Alarm", "RS485Off" })
                    .Concat(Enumerable.Range(0, 8).SelectMany(n => new[] { "ControlJumpLatch_0" + n, "ControlJumpLatchActive_0" + n })).ToList();
                var values = channels.SelectMany(n => new[] { "Current", "MainValue", "ConstantADC", "PluginVariableRms", "PluginVariableVpp" }.Select(x => $"Channel{n}_{x}"));
                var group = ModelExtensions.GetAllGroupsFromParameterGroup(layout.ParametersGroup).Single(x => x.GuiPluginName == browser);
                // The group must hold exactly these tags and no others, and comparing the sorted
                // lists also catches a duplicate.
                Assert.Equal(lamps.Concat(values).OrderBy(x => x), group.Parameters.Select(x => x.Tag).OrderBy(x => x));
                // Four 0xFF bytes set whichever bit or bits a lamp reads, so every lamp's data
                // type and format must print "1".
                foreach (var lamp in group.Parameters.Where(x => lamps.Contains(x.Tag)))
                    Assert.Equal("1", lamp.DataType.ConvertToString(lamp.DataType.FetchValue(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, 0), lamp.Format));

                // Each key is a tag followed by a 4-digit hex address; the older layout puts the
                // output current limits at 0450 to 0754, the 1.7 layout at 0F14 to 0F78.
                var outCurrents = browser == "MK32Browser"
                    ? Enumerable.Range(4, 4).SelectMany(k => new[] { $"OutCurrentMin0{k}50", $"OutCurrentMax0{k}54" })
                    : new[] { 1, 3, 5, 7 }.SelectMany(k => new[] { $"OutCurrentMin0F{k}4", $"OutCurrentMax0F{k}8" });
                // i runs from 0x08 to 0x0B and {i:X} prints one hex digit after the literal 0,
                // giving ConstValueMin0818 up to VariableValueMax0B20.
                var keys = Enumerable.Range(0x08, 4).SelectMany(i => new[] { $"ConstValueMin0{i:X}18", $"ConstValueMax0{i:X}1C", $"VariableValueMax0{i:X}20" })
                    .Concat(outCurrents).Concat(new[] { "Address1408", "Speed140A" });
                foreach (var key in keys)
                    Assert.NotNull(layout.ParametersGroup.FindParameterByTagAndAddress(key));
            }
        }
    }
}
