// Stand-in for the GOLD parser engine (com.calitha.goldparser), written for this project from
// the calls of LogicRuleParser. It reads a plain-text grammar table, not a compiled one:
//
//   # comment
//   symbol <id> <kind> <name> [<spelling as a regular expression>]
//       kinds: eof, error, whitespace (skipped between tokens), terminal, nonterminal
//   start <name>
//   rule <id> <name> ::= <name> <name> ...
//
// Fields are separated by blanks; names hold none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace com.calitha.goldparser
{
    public class CGTReader
    {
        private readonly Grammar grammar = new Grammar();

        /// <summary>
        /// Reads the whole table from the stream; the caller keeps the stream.
        /// </summary>
        public CGTReader(Stream stream)
        {
            var reader = new StreamReader(stream, Encoding.UTF8);
            var byName = new Dictionary<string, Symbol>();
            string line;
            for (int lineNumber = 1; (line = reader.ReadLine()) != null; lineNumber++)
            {
                string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0 || fields[0].StartsWith("#"))
                    continue;
                switch (fields[0])
                {
                    case "symbol" when fields.Length == 4 || fields.Length == 5:
                        var symbol = new Symbol(int.Parse(fields[1]), fields[3], ParseKind(fields[2], lineNumber),
                                                fields.Length == 5 ? fields[4] : null);
                        grammar.Symbols.Add(symbol);
                        byName.Add(symbol.Name, symbol);
                        break;
                    case "start" when fields.Length == 2:
                        grammar.Start = Find(byName, fields[1], lineNumber);
                        break;
                    case "rule" when fields.Length >= 4 && fields[3] == "::=":
                        grammar.Rules.Add(new Rule(int.Parse(fields[1]), Find(byName, fields[2], lineNumber),
                                                   fields.Skip(4).Select(name => Find(byName, name, lineNumber)).ToArray()));
                        break;
                    default:
                        throw new InvalidDataException($"Grammar table line {lineNumber}: '{line}' is not understood.");
                }
            }
            if (grammar.Start == null)
                throw new InvalidDataException("Grammar table has no start symbol.");
        }

        public LALRParser CreateNewParser()
        {
            return new LALRParser(grammar);
        }

        private static SymbolKind ParseKind(string kind, int lineNumber)
        {
            switch (kind)
            {
                case "eof": return SymbolKind.EOF;
                case "error": return SymbolKind.Error;
                case "whitespace": return SymbolKind.Whitespace;
                case "terminal": return SymbolKind.Terminal;
                case "nonterminal": return SymbolKind.Nonterminal;
                default: throw new InvalidDataException($"Grammar table line {lineNumber}: unknown symbol kind '{kind}'.");
            }
        }

        private static Symbol Find(Dictionary<string, Symbol> byName, string name, int lineNumber)
        {
            if (!byName.TryGetValue(name, out Symbol symbol))
                throw new InvalidDataException($"Grammar table line {lineNumber}: symbol '{name}' is not declared.");
            return symbol;
        }
    }
}
