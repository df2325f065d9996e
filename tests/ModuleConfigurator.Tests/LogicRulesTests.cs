using System;
using System.Collections.Generic;
using System.Linq;
using com.calitha.goldparser;
using ModuleConfigurator.Plugins.Common.LogicRules;
using Xunit;

namespace ModuleConfigurator.Tests
{
    /// <summary>
    /// The logic rule editor's path: parse the formula, compile it to instruction words ended by
    /// 0xF800, decompile words back to a formula.
    /// </summary>
    public class LogicRulesTests
    {
        private readonly LogicRuleParser parser =
            new LogicRuleParser("ModuleConfigurator.Plugins.MK32.MK32CellLogicRuleEditor.Properties.Resources", "MK32LogicRule");

        /// <summary>
        /// Writes the end word 0xF800 at index InstrNum, just past the last instruction, and
        /// returns the words up to and including it; for "memGL.1 -&gt; memGL.2" InstrNum is 2, so
        /// three words come back.
        /// </summary>
        private ushort[] Compile(string formula)
        {
            var generator = new InstructionCodeGen();
            parser.Parse(formula).Accept(generator);
            generator.Instructions[generator.InstrNum] = 0xF800;
            return generator.Instructions.Take(generator.InstrNum + 1).ToArray();
        }

        private static string Decompile(ushort[] words)
        {
            var decompiler = new Decompiler();
            // Pads the words with zeros to 16; a program of six words gets ten zero words after
            // its 0xF800.
            decompiler.Decompile(words.Concat(new ushort[16 - words.Length]).ToArray());
            return decompiler.Formula;
        }

        [Fact]
        public void RuleCompilesAndItsDecompiledTextCompilesToTheSameWords()
        {
            ushort[] words = Compile("sysGL.1 | (sysER.2 ^ !cnTP.3 & memGL.4)");

            // cnTP.3 to the register, negate, & memGL.4, ^ sysER.2, | sysGL.1, end.
            Assert.Equal(new ushort[] { 0x0A83, 0x2000, 0x3144, 0x3882, 0x2841, 0xF800 }, words);
            string formula = Decompile(words);
            Assert.Equal("(!cnTP.3 & memGL.4 ^ sysER.2) | sysGL.1", formula);
            Assert.Equal(words, Compile(formula));
        }

        [Fact]
        public void AssignmentToGlobalMemoryRoundTrips()
        {
            ushort[] words = Compile("memGL.1 -> memGL.2");

            Assert.Equal(new ushort[] { 0x0941, 0x1142, 0xF800 }, words);
            Assert.Equal("memGL.1 -> memGL.2", Decompile(words));
        }

        [Fact]
        public void LocalMemoryBitsParseAndCompile()
        {
            Assert.Equal(new ushort[] { 0x09C3, 0x2000, 0xF800 }, Compile("!memLC.3"));
        }

        [Fact]
        public void SyntaxAndTokenErrorsFireTheirCallbacksAndParseReturnsNull()
        {
            var unexpected = new List<TerminalToken>();
            var unknown = new List<TerminalToken>();
            parser.SetParseErrorHandler((p, e) => unexpected.Add(e.UnexpectedToken));
            parser.SetTokenErrorHandler((p, e) => unknown.Add(e.Token));

            Assert.Null(parser.Parse("sysGL.1 | & memGL.2"));
            Assert.Null(parser.Parse("sysGL.1 # memGL.2"));

            // Positions are character indexes: in "sysGL.1 | & memGL.2" the & is at index 10, in
            // "sysGL.1 # memGL.2" the # is at 8, and each parse raises only its own kind of error.
            Assert.Equal(("&", 10), (Assert.Single(unexpected).Text, unexpected[0].Location.Position));
            Assert.Equal(("#", 8), (Assert.Single(unknown).Text, unknown[0].Location.Position));
        }

        [Fact]
        public void RuleLongerThanTheModuleAllowsFailsWithTheLongRuleMessage()
        {
            // Chain(n) joins n inputs with n - 1 ORs; 13 inputs, with the end word, fill exactly
            // MAX_INSTRUCTION_NUM words, and 14 overflow and must fail with the module's message
            // rather than a bare index error.
            string Chain(int count) => string.Join(" | ", Enumerable.Range(0, count).Select(i => "sysGL." + i));

            Assert.Equal(CodeInterpreter.MAX_INSTRUCTION_NUM, Compile(Chain(13)).Length);
            var error = Assert.Throws<IndexOutOfRangeException>(() => Compile(Chain(14)));
            Assert.Equal("The logic rule is too long for the module.", error.Message);
        }
    }
}
