/*
 * Checks that RegistersSplitter.SplitRegisters groups registers into blocks no larger than a byte
 * limit, in the same way the communicator calls it. A register longer than the limit is cut into
 * consecutive parts, and neighbouring registers are packed into one group, duplicate addresses
 * included.
 */
using System.Collections.Generic;
using System.Linq;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Splitter;
using Xunit;

namespace ModuleConfigurator.Tests
{
    public class RegistersSplitterTests
    {
        /// <summary>
        /// Each content byte equals its own address, so a group's Content shows exactly which
        /// addresses ended up in it.
        /// </summary>
        private static RegisterInfo Info(int address, int size) =>
            new RegisterInfo(address, size, Enumerable.Range(address, size).Select(x => (byte)x).ToArray(), ERegisterAccessMode.ReadWrite);

        [Fact]
        public void SplitsAsTheCommunicatorAsks_LongRegisterInPartsNeighboursPackedSharedAddressJoined()
        {
            // As CommunicatorBase calls it: limit in bytes, no zero filling between registers.
            var groups = RegistersSplitter.SplitRegisters(new List<RegisterInfo>
            {
                Info(100, 10), Info(0, 2), Info(2, 2), Info(2, 2), Info(8, 2)
            }, 4, false);

            var ranges = groups.Select(g => (g.Address, g.Size)).OrderBy(x => x.Address).ToList();
            // With a 4-byte limit, the 10-byte register at 100 becomes 100–103, 104–107 and
            // 108–109. The registers at 0 and at 2 fill group 0–3, and the register at 8 stands on
            // its own.
            Assert.Equal(new[] { (0, 4), (8, 2), (100, 4), (104, 4), (108, 2) }, ranges);

            var longParts = groups.Where(g => g.Address >= 100).ToList();
            // Every part carries the single original register, which records that it was split
            // into 3 parts.
            Assert.All(longParts, g => Assert.Equal(3, g.RegisterInfos.Single().AmountSplitParts));
            Assert.Equal(new byte[] { 104, 105, 106, 107 }, longParts.Single(g => g.Address == 104).Content);

            var first = groups.Single(g => g.Address == 0);
            // Both registers at address 2 stay in the group, so the group holds three register
            // infos for four bytes.
            Assert.Equal(3, first.RegisterInfos.Count);
            Assert.Equal(new byte[] { 0, 1, 2, 3 }, first.Content);
        }
    }
}
