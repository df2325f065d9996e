// Stand-in for the GOLD parser engine (com.calitha.goldparser), written for this project from
// the calls of LogicRuleParser: symbols, rules and the tokens of a reduction tree.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace com.calitha.goldparser
{
    internal enum SymbolKind
    {
        Nonterminal,
        Terminal,
        Whitespace,
        EOF,
        Error
    }

    public class Symbol
    {
        internal Symbol(int id, string name, SymbolKind kind, string pattern)
        {
            Id = id;
            Name = name;
            Kind = kind;
            // \G anchors the spelling at the position the tokenizer is looking at.
            Pattern = pattern == null ? null : new Regex(@"\G(?:" + pattern + ")", RegexOptions.CultureInvariant);
        }

        public int Id { get; }

        internal string Name { get; }

        internal SymbolKind Kind { get; }

        internal Regex Pattern { get; }

        public override string ToString() => Name;
    }

    public class Rule
    {
        internal Rule(int id, Symbol head, Symbol[] body)
        {
            Id = id;
            Head = head;
            Body = body;
        }

        public int Id { get; }

        internal Symbol Head { get; }

        internal Symbol[] Body { get; }
    }

    public class Location
    {
        internal Location(int position)
        {
            Position = position;
        }

        /// <summary>
        /// Index of the token's first character in the parsed text.
        /// </summary>
        public int Position { get; }
    }

    public abstract class Token
    {
    }

    public class TerminalToken : Token
    {
        internal TerminalToken(Symbol symbol, string text, Location location)
        {
            Symbol = symbol;
            Text = text;
            Location = location;
        }

        public Symbol Symbol { get; }

        public string Text { get; }

        public Location Location { get; }

        /// <summary>
        /// The text as written; the end of input, which has none, shows its symbol's name.
        /// </summary>
        public override string ToString() => Text.Length > 0 ? Text : Symbol.Name;
    }

    public class NonterminalToken : Token
    {
        internal NonterminalToken(Rule rule, Token[] tokens)
        {
            Rule = rule;
            Tokens = tokens;
        }

        public Rule Rule { get; }

        /// <summary>
        /// One token for each symbol on the right side of the rule, in order.
        /// </summary>
        public Token[] Tokens { get; }
    }

    internal class Grammar
    {
        public readonly List<Symbol> Symbols = new List<Symbol>();
        public readonly List<Rule> Rules = new List<Rule>();
        public Symbol Start;
    }
}
