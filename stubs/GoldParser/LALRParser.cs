// Stand-in for the GOLD parser engine (com.calitha.goldparser), written for this project from
// the calls of LogicRuleParser. Despite the name it builds no LALR tables: it tokenizes by the
// spellings of the grammar table (longest match, the first declared on a tie) and parses top
// down, trying every rule of a symbol and remembering the results for each symbol and position,
// so any grammar without left recursion parses; the first rule that reads the whole input wins.
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.calitha.goldparser
{
    public class TokenErrorEventArgs : EventArgs
    {
        internal TokenErrorEventArgs(TerminalToken token)
        {
            Token = token;
        }

        /// <summary>
        /// The character no terminal spells, as an Error token.
        /// </summary>
        public TerminalToken Token { get; }
    }

    public class ParseErrorEventArgs : EventArgs
    {
        internal ParseErrorEventArgs(TerminalToken unexpectedToken)
        {
            UnexpectedToken = unexpectedToken;
        }

        /// <summary>
        /// The token at the furthest position the grammar could not go past.
        /// </summary>
        public TerminalToken UnexpectedToken { get; }
    }

    public class LALRParser
    {
        public delegate void TokenErrorHandler(LALRParser parser, TokenErrorEventArgs args);

        public delegate void ParseErrorHandler(LALRParser parser, ParseErrorEventArgs args);

        /// <summary>
        /// The stand-in has no user objects, so tokens are always kept in the tree.
        /// </summary>
        public enum StoreTokensMode
        {
            NoUserObject
        }

        private readonly Grammar grammar;
        private List<TerminalToken> tokens;
        private Dictionary<(Symbol, int), List<(Token Token, int End)>> results;
        private int furthestFailure;

        internal LALRParser(Grammar grammar)
        {
            this.grammar = grammar;
        }

        /// <summary>
        /// When set, a reduction by a rule whose right side is a single nonterminal is left out of
        /// the tree and its child stands in its place.
        /// </summary>
        public bool TrimReductions { get; set; }

        public StoreTokensMode StoreTokens { get; set; }

        public event TokenErrorHandler OnTokenError;

        public event ParseErrorHandler OnParseError;

        /// <summary>
        /// Returns the reduction of the start symbol, or null after raising OnTokenError or
        /// OnParseError.
        /// </summary>
        public NonterminalToken Parse(string input)
        {
            tokens = Tokenize(input);
            if (tokens == null)
                return null;
            results = new Dictionary<(Symbol, int), List<(Token Token, int End)>>();
            furthestFailure = 0;
            int eof = tokens.Count - 1;
            foreach (var result in Expand(grammar.Start, 0))
            {
                if (result.End == eof)
                    return result.Token as NonterminalToken;
                furthestFailure = Math.Max(furthestFailure, result.End);
            }
            OnParseError?.Invoke(this, new ParseErrorEventArgs(tokens[furthestFailure]));
            return null;
        }

        private List<TerminalToken> Tokenize(string input)
        {
            var list = new List<TerminalToken>();
            var spelled = grammar.Symbols.Where(s => s.Pattern != null).ToList();
            int position = 0;
            while (position < input.Length)
            {
                Symbol symbol = null;
                int length = 0;
                foreach (var candidate in spelled)
                {
                    var match = candidate.Pattern.Match(input, position);
                    if (match.Success && match.Length > length)
                    {
                        symbol = candidate;
                        length = match.Length;
                    }
                }
                if (symbol == null)
                {
                    var error = grammar.Symbols.First(s => s.Kind == SymbolKind.Error);
                    OnTokenError?.Invoke(this, new TokenErrorEventArgs(
                        new TerminalToken(error, input.Substring(position, 1), new Location(position))));
                    return null;
                }
                if (symbol.Kind != SymbolKind.Whitespace)
                    list.Add(new TerminalToken(symbol, input.Substring(position, length), new Location(position)));
                position += length;
            }
            list.Add(new TerminalToken(grammar.Symbols.First(s => s.Kind == SymbolKind.EOF), "", new Location(position)));
            return list;
        }

        /// <summary>
        /// Every way the symbol reads the tokens from the position: the token it makes and the
        /// position after it, in the order of the rules.
        /// </summary>
        private List<(Token Token, int End)> Expand(Symbol symbol, int position)
        {
            if (symbol.Kind != SymbolKind.Nonterminal)
            {
                if (tokens[position].Symbol == symbol && symbol.Kind != SymbolKind.EOF)
                    return new List<(Token, int)> { (tokens[position], position + 1) };
                furthestFailure = Math.Max(furthestFailure, position);
                return new List<(Token, int)>();
            }
            if (results.TryGetValue((symbol, position), out var known))
                return known;
            var found = new List<(Token Token, int End)>();
            // Entered before the rules are tried, so a left-recursive rule finds nothing rather
            // than looping.
            results[(symbol, position)] = found;
            foreach (var rule in grammar.Rules.Where(r => r.Head == symbol))
            {
                var partials = new List<(List<Token> Children, int End)> { (new List<Token>(), position) };
                foreach (var part in rule.Body)
                {
                    partials = partials.SelectMany(p => Expand(part, p.End)
                                                        .Select(r => (new List<Token>(p.Children) { r.Token }, r.End)))
                                       .ToList();
                }
                foreach (var partial in partials)
                {
                    bool trim = TrimReductions && rule.Body.Length == 1 && rule.Body[0].Kind == SymbolKind.Nonterminal;
                    found.Add((trim ? partial.Children[0] : new NonterminalToken(rule, partial.Children.ToArray()), partial.End));
                }
            }
            return found;
        }
    }
}
