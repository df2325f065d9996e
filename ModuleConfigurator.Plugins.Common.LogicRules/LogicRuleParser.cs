/*
 * Turns logic rule text into an Expression tree. A GOLD LALR parser is built from a compiled
 * grammar table, and the token tree it returns is walked to make Variable, UnaryExpression and
 * BinaryExpression nodes. Each constructor calls Init once to build the shared parser field before
 * Parse can run. CreateObject passes terminals to CreateObjectFromTerminal, which gives a byte for
 * bit numbers and a Variable.EType for keywords; it passes reductions to
 * CreateObjectFromNonTerminal, which joins those values into nodes. Precedence comes from the
 * grammar: '!' binds tightest, then '&', then '|' and '^' together, with '->' only at statement
 * level.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using com.calitha.commons;
using com.calitha.goldparser;
using ModuleConfigurator.Plugins.Common.LogicRules.Exceptions;
using Variable = ModuleConfigurator.Plugins.Common.LogicRules.Expressions.Variable;
using ModuleConfigurator.Plugins.Common.LogicRules.Expressions;

namespace ModuleConfigurator.Plugins.Common.LogicRules
{
    public class LogicRuleParser
    {
        /// <summary>
        /// Each value must equal the symbol's index in the loaded grammar table, because
        /// CreateObjectFromTerminal compares token.Symbol.Id against these numbers. If the table
        /// numbers its symbols differently, keywords map to the wrong Variable.EType or throw
        /// "Unknown symbol".
        /// </summary>
        private enum SymbolConstants
        {
            SYMBOL_EOF            =0,  // (EOF)
            SYMBOL_ERROR          =1,  // (Error)
            SYMBOL_WHITESPACE     =2,  // Whitespace
            SYMBOL_EXCLAM         =3,  // '!'
            SYMBOL_AMP            =4,  // '&'
            SYMBOL_LPARAN         =5,  // '('
            SYMBOL_RPARAN         =6,  // ')'
            SYMBOL_DOT            =7,  // '.'
            SYMBOL_CARET          =8,  // '^'
            SYMBOL_PIPE           =9,  // '|'
            SYMBOL_MINUSGT        =10, // '->'
            /// <summary>
            /// BitNumber is the only terminal whose text is turned into a value; every other
            /// punctuation symbol yields null.
            /// </summary>
            SYMBOL_BITNUMBER      =11, // BitNumber
            SYMBOL_MemoryCycle    =17, // MemoryCycle
            SYMBOL_MemoryGlobal   =18, // MemoryGlobal
            SYMBOL_MemoryLocal    =19, // MemoryLocal
            SYMBOL_MemorySetPC    =20, // MemorySetPC
            SYMBOL_SysStatusError =23, // SysStatusError
            SYMBOL_SysStatusGlobal=24, // SysStatusGlobal
            SYMBOL_SysStatusWarning=25, // SysStatusWarning
            SYMBOL_StatusFrequency=21, // StatusFrequency
            SYMBOL_StatusVariable =22, // StatusVariable
            SYMBOL_cnTestPoint    =14, // cnTestPoint
            SYMBOL_cnTestStability=15, // cnTestStability
            SYMBOL_cnTestJumpFlag =13, // cnTestJumpFlag
            SYMBOL_cnTestJumpActive=12, // cnTestJumpActive
            SYMBOL_cnTestTrend    =16, // cnTestTrend
            /// <summary>
            /// Ids 26 to 33 are nonterminals, written in angle brackets in the grammar.
            /// </summary>
            SYMBOL_CONJEXPR       =26, // <ConjExpr>
            SYMBOL_IDENTIFIER     =27, // <Identifier>
            SYMBOL_LOGICRULE      =28, // <LogicRule>
            SYMBOL_LVALUE         =29, // <LValue>
            SYMBOL_OPERAND        =30, // <Operand>
            SYMBOL_STATEMENT      =31, // <Statement>
            SYMBOL_UNARYEXPR      =32, // <UnaryExpr>
            SYMBOL_VARIABLE       =33, // <Variable>
        }

        /// <summary>
        /// Each value must equal the rule's index in the grammar table, since
        /// CreateObjectFromNonTerminal switches on token.Rule.Id. The production beside each one
        /// fixes the Tokens indices used in its case.
        /// </summary>
        private enum RuleConstants : int
        {
            RULE_STATEMENT_MINUSGT = 0,   //  <Statement> ::= <LValue> '->' <LValue>
            RULE_STATEMENT         = 1,   //  <Statement> ::= <LogicRule>
            RULE_LVALUE_MEMORYGLOBAL_DOT_BITNUMBER = 2,   //  <LValue> ::= MemoryGlobal '.' BitNumber
            RULE_LOGICRULE_PIPE    = 3,   //  <LogicRule> ::= <ConjExpr> '|' <LogicRule>
            RULE_LOGICRULE_CARET   = 4,   //  <LogicRule> ::= <ConjExpr> '^' <LogicRule>
            RULE_LOGICRULE         = 5,   //  <LogicRule> ::= <ConjExpr>
            RULE_CONJEXPR_AMP      = 6,   //  <ConjExpr> ::= <UnaryExpr> '&' <ConjExpr>
            RULE_CONJEXPR          = 7,   //  <ConjExpr> ::= <UnaryExpr>
            RULE_UNARYEXPR_EXCLAM  = 8,   //  <UnaryExpr> ::= '!' <UnaryExpr>
            RULE_UNARYEXPR         = 9,   //  <UnaryExpr> ::= <Operand>
            RULE_OPERAND           = 10,  //  <Operand> ::= <Variable>
            RULE_OPERAND_LPARAN_RPARAN = 11,  //  <Operand> ::= '(' <LogicRule> ')'
            RULE_VARIABLE_DOT_BITNUMBER = 12,  //  <Variable> ::= <Identifier> '.' BitNumber
            RULE_IDENTIFIER_SysStatusGlobal = 13,  //  <Identifier> ::= SysStatusGlobal
            RULE_IDENTIFIER_SysStatusError = 14,  //  <Identifier> ::= SysStatusError
            RULE_IDENTIFIER_SysStatusWarning = 15,  //  <Identifier> ::= SysStatusWarning
            RULE_IDENTIFIER_MemorySetPC = 16,  //  <Identifier> ::= MemorySetPC
            RULE_IDENTIFIER_MemoryGlobal = 17,  //  <Identifier> ::= MemoryGlobal
            RULE_IDENTIFIER_MemoryCycle = 18,  //  <Identifier> ::= MemoryCycle
            RULE_IDENTIFIER_MemoryLocal = 19,  //  <Identifier> ::= MemoryLocal
            RULE_IDENTIFIER_StatusFrequency = 20,  //  <Identifier> ::= StatusFrequency
            RULE_IDENTIFIER_StatusVariable = 21,  //  <Identifier> ::= StatusVariable
            RULE_IDENTIFIER_cnTestPoint = 22,  //  <Identifier> ::= cnTestPoint
            RULE_IDENTIFIER_cnTestStability = 23,  //  <Identifier> ::= cnTestStability
            RULE_IDENTIFIER_cnTestJumpFlag = 24,  //  <Identifier> ::= cnTestJumpFlag
            RULE_IDENTIFIER_cnTestJumpActive = 25,  //  <Identifier> ::= cnTestJumpActive
            RULE_IDENTIFIER_cnTestTrend = 26,  //  <Identifier> ::= cnTestTrend
        }

        /// <summary>
        /// Set only in Init, so it is ready once any constructor has returned.
        /// </summary>
        private LALRParser parser;

        /// <summary>
        /// The file holds the compiled grammar tables. The stream is closed once the parser has
        /// been built.
        /// </summary>
        public LogicRuleParser(string filename)
        {
            // FileShare.Read lets other readers open the grammar file at the same time. CGTReader
            // reads the tables inside Init, so the file can be closed right after.
            FileStream cgtFile = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            Init(cgtFile);
            cgtFile.Close();
        }

        /// <summary>
        /// baseName and resourceName are passed to ResourceUtil to find the byte array of the
        /// compiled grammar.
        /// </summary>
        public LogicRuleParser(string baseName, string resourceName)
        {
            // Reads the embedded compiled grammar from this assembly's resources.
            byte[] grammar = ResourceUtil.GetByteArrayResource(Assembly.GetExecutingAssembly(), baseName, resourceName);
            // The bytes are wrapped in a stream because Init reads the grammar only from a Stream.
            MemoryStream ms = new MemoryStream(grammar);
            Init(ms);
            ms.Close();
        }

        /// <summary>
        /// The caller keeps ownership of the stream; it is not closed here.
        /// </summary>
        public LogicRuleParser(Stream stream)
        {
            Init(stream);
        }

        /// <summary>
        /// All three constructors route here, so parser settings are made in one place.
        /// </summary>
        private void Init(Stream stream)
        {
            CGTReader reader = new CGTReader(stream);
            parser = reader.CreateNewParser();
            // Keeps single-child reductions so every rule in CreateObjectFromNonTerminal is
            // visited.
            parser.TrimReductions = false;
            // Child tokens are kept in each reduction, so the tree walk can read token.Tokens for
            // operands and bit numbers.
            parser.StoreTokens = LALRParser.StoreTokensMode.NoUserObject;
        }

        /// <summary>
        /// Example: "SysStatusError.3 &amp; !MemoryGlobal.1" reduces through rule 6. Its left child
        /// becomes Variable(SysStatusError, 3) and its right child becomes
        /// UnaryExpression(Negation, Variable(MemoryGlobal, 1)), joined in a BitwiseAnd
        /// BinaryExpression. The tree walk can also throw, for example OverflowException for a bit
        /// number above 255.
        /// </summary>
        public Expression Parse(string source)
        {
            NonterminalToken root = parser.Parse(source);
            // A null root means the parse failed; the error handlers have already been raised.
            if (root == null) return null;
            return CreateObject(root) as Expression;
        }

        /// <summary>
        /// The handler is added with +=, so each call adds one more subscriber and none is removed.
        /// Handlers run during parser.Parse, before it returns a null root.
        /// </summary>
        public void SetTokenErrorHandler(LALRParser.TokenErrorHandler handler)
        {
            parser.OnTokenError += handler;
        }

        /// <summary>
        /// Like the token handler, repeated calls stack up handlers on the same parser event.
        /// </summary>
        public void SetParseErrorHandler(LALRParser.ParseErrorHandler handler)
        {
            parser.OnParseError += handler;
        }

        /// <summary>
        /// A token that is not a TerminalToken is cast to NonterminalToken, so every token must be
        /// one of the two.
        /// </summary>
        private object CreateObject(Token token)
        {
            // Tokens that are not terminals are reductions of grammar rules.
            switch (token as TerminalToken)
            {
                case null:
                    return CreateObjectFromNonTerminal((NonterminalToken) token);
                default:
                    return CreateObjectFromTerminal((TerminalToken) token);
            }
        }

        /// <summary>
        /// Used only on children that reduce to an Expression. A bit number child would fail the
        /// cast, and a punctuation child would give null.
        /// </summary>
        private Expression CreateExpression(Token token)
        {
            return (Expression) CreateObject(token);
        }

        /// <summary>
        /// Returns null for punctuation and nonterminal symbols. Only bit numbers and identifier
        /// keywords carry a value.
        /// </summary>
        private static object CreateObjectFromTerminal(TerminalToken token)
        {
            // The switch on the symbol id decides which terminals carry a value: bit numbers give
            // a byte and identifier keywords give an EType.
            switch (token.Symbol.Id)
            {
                case (int)SymbolConstants.SYMBOL_EOF:
                    return null;
                case (int)SymbolConstants.SYMBOL_ERROR:
                    return null;
                case (int)SymbolConstants.SYMBOL_WHITESPACE:
                    return null;
                case (int)SymbolConstants.SYMBOL_EXCLAM:
                    return null;
                case (int)SymbolConstants.SYMBOL_AMP:
                    return null;
                case (int)SymbolConstants.SYMBOL_LPARAN:
                    return null;
                case (int)SymbolConstants.SYMBOL_RPARAN:
                    return null;
                case (int)SymbolConstants.SYMBOL_DOT:
                    return null;
                case (int)SymbolConstants.SYMBOL_CARET:
                    return null;
                case (int)SymbolConstants.SYMBOL_PIPE:
                    return null;
                case (int)SymbolConstants.SYMBOL_MINUSGT:
                    return null;
                // The result is a boxed byte, which rules 2 and 12 unbox with (byte); unboxing it
                // as any other type would throw InvalidCastException.
                case (int)SymbolConstants.SYMBOL_BITNUMBER:
                    CultureInfo culture = new CultureInfo("en-US");
                    // Parses with a fixed culture so the result does not depend on the user's
                    // locale. A number above 255 throws OverflowException.
                    return Byte.Parse(token.Text, culture);
                // Each keyword is returned as a boxed Variable.EType. Rule 12 unboxes it as the
                // first argument of the Variable constructor.
                case (int)SymbolConstants.SYMBOL_SysStatusGlobal:
                    return Variable.EType.SysStatusGlobal;
                case (int)SymbolConstants.SYMBOL_SysStatusError:
                    return Variable.EType.SysStatusError;
                case (int)SymbolConstants.SYMBOL_SysStatusWarning:
                    return Variable.EType.SysStatusWarning;
                case (int)SymbolConstants.SYMBOL_MemorySetPC:
                    return Variable.EType.MemorySetPC;
                case (int)SymbolConstants.SYMBOL_MemoryGlobal:
                    return Variable.EType.MemoryGlobal;
                case (int)SymbolConstants.SYMBOL_MemoryCycle:
                    return Variable.EType.MemoryCycle;
                case (int)SymbolConstants.SYMBOL_MemoryLocal:
                    return Variable.EType.MemoryLocal;
                case (int)SymbolConstants.SYMBOL_StatusFrequency:
                    return Variable.EType.StatusFrequency;
                case (int)SymbolConstants.SYMBOL_StatusVariable:
                    return Variable.EType.StatusVariable;
                case (int)SymbolConstants.SYMBOL_cnTestPoint:
                    return Variable.EType.cnTestPoint;
                case (int)SymbolConstants.SYMBOL_cnTestStability:
                    return Variable.EType.cnTestStability;
                case (int)SymbolConstants.SYMBOL_cnTestJumpFlag:
                    return Variable.EType.cnTestJumpFlag;
                case (int)SymbolConstants.SYMBOL_cnTestJumpActive:
                    return Variable.EType.cnTestJumpActive;
                case (int)SymbolConstants.SYMBOL_cnTestTrend:
                    return Variable.EType.cnTestTrend;
                // Nonterminal symbols reaching this method give null, just as punctuation does.
                case (int)SymbolConstants.SYMBOL_CONJEXPR:
                    return null;
                case (int)SymbolConstants.SYMBOL_IDENTIFIER:
                    return null;
                case (int)SymbolConstants.SYMBOL_LOGICRULE:
                    return null;
                case (int)SymbolConstants.SYMBOL_LVALUE:
                    return null;
                case (int)SymbolConstants.SYMBOL_OPERAND:
                    return null;
                case (int)SymbolConstants.SYMBOL_STATEMENT:
                    return null;
                case (int)SymbolConstants.SYMBOL_UNARYEXPR:
                    return null;
                case (int)SymbolConstants.SYMBOL_VARIABLE:
                    return null;
                // An id with no case here, such as an extra symbol in the grammar table, throws
                // SymbolException.
                default:
                    throw new SymbolException("Unknown symbol");
            }
        }

        /// <summary>
        /// Builds the tree from the grammar rules. Operators nest on the right, so "a | b | c"
        /// becomes a | (b | c).
        /// </summary>
        public object CreateObjectFromNonTerminal(NonterminalToken token)
        {
            // The switch on the rule id picks the node to build. Each case reads its children from
            // token.Tokens at the positions set by the production shown beside it.
            switch (token.Rule.Id)
            {
                // Both sides are LValue, so only memGL bits can appear around "->".
                case (int)RuleConstants.RULE_STATEMENT_MINUSGT:
                    // <Statement> ::= <LValue> '->' <LValue>
                    return new BinaryExpression(BinaryExpression.EOperation.Assign,
                                         CreateExpression(token.Tokens[0]),
                                         CreateExpression(token.Tokens[2]));
                // Since TrimReductions is false, a lone variable passes up unchanged through
                // Statement, LogicRule, ConjExpr, UnaryExpr and Operand.
                case (int)RuleConstants.RULE_STATEMENT:
                    // <Statement> ::= <LogicRule>
                    return CreateExpression(token.Tokens[0]);
                // The token at index 1 is the dot, so the bit number is at index 2.
                case (int)RuleConstants.RULE_LVALUE_MEMORYGLOBAL_DOT_BITNUMBER:
                    // <LValue> ::= MemoryGlobal '.' BitNumber
                    return new Variable(Variable.EType.MemoryGlobal, (byte)CreateObject(token.Tokens[2]));
                // '|' and '^' share the LogicRule level and so have no precedence over each other.
                // "a ^ b | c" becomes a ^ (b | c).
                case (int)RuleConstants.RULE_LOGICRULE_PIPE:
                    // <LogicRule> ::= <ConjExpr> '|' <LogicRule>
                    return new BinaryExpression(BinaryExpression.EOperation.BitwiseOr,
                                                 CreateExpression(token.Tokens[0]),
                                                 CreateExpression(token.Tokens[2]));
                // Index 1 is the caret, so the operands sit at indices 0 and 2, as in the pipe
                // rule.
                case (int)RuleConstants.RULE_LOGICRULE_CARET:
                    // <LogicRule> ::= <ConjExpr> '^' <LogicRule>
                    return new BinaryExpression(BinaryExpression.EOperation.BitwiseXor,
                                                 CreateExpression(token.Tokens[0]),
                                                 CreateExpression(token.Tokens[2]));
                // A ConjExpr with no '|' or '^' after it passes its object up unchanged.
                case (int)RuleConstants.RULE_LOGICRULE:
                    // <LogicRule> ::= <ConjExpr>
                    return CreateExpression(token.Tokens[0]);
                // '&' binds tighter than '|' and '^' because ConjExpr consumes it first: "a & b |
                // c" reduces as ConjExpr(a & b) '|' LogicRule(c).
                case (int)RuleConstants.RULE_CONJEXPR_AMP:
                    // <ConjExpr> ::= <UnaryExpr> '&' <ConjExpr>
                    return new BinaryExpression(BinaryExpression.EOperation.BitwiseAnd,
                                                 CreateExpression(token.Tokens[0]),
                                                 CreateExpression(token.Tokens[2]));
                // A single UnaryExpr with no '&' after it is returned as it is.
                case (int)RuleConstants.RULE_CONJEXPR:
                    // <ConjExpr> ::= <UnaryExpr>
                    return CreateExpression(token.Tokens[0]);
                // Index 0 is the '!' itself. Nested negations such as "!!a" give two stacked
                // Negation nodes, with no merging.
                case (int)RuleConstants.RULE_UNARYEXPR_EXCLAM:
                    // <UnaryExpr> ::= '!' <UnaryExpr>
                    return new UnaryExpression(UnaryExpression.EOperation.Negation, 
                                          CreateExpression(token.Tokens[1]));
                // An Operand without a leading '!' passes through unchanged.
                case (int)RuleConstants.RULE_UNARYEXPR:
                    // <UnaryExpr> ::= <Operand>
                    return CreateExpression(token.Tokens[0]);
                // The Variable node built by rule 12 is returned without wrapping.
                case (int)RuleConstants.RULE_OPERAND:
                    // <Operand> ::= <Variable>
                    return CreateExpression(token.Tokens[0]);
                // Parentheses add no node; grouping lives in the tree shape alone.
                case (int)RuleConstants.RULE_OPERAND_LPARAN_RPARAN:
                    // <Operand> ::= '(' <LogicRule> ')'
                    return CreateExpression(token.Tokens[1]);
                // Tokens[0] is the Identifier reduction, which yields the EType through rules 13
                // to 26. Example: "cnTestTrend.5" gives Variable(cnTestTrend, 5).
                case (int)RuleConstants.RULE_VARIABLE_DOT_BITNUMBER:
                    // <Variable> ::= <Identifier> '.' BitNumber
                    return new Variable((Variable.EType)CreateObject(token.Tokens[0]), (byte)CreateObject(token.Tokens[2]));
                // Each identifier rule has a single keyword child and returns the EType that
                // CreateObjectFromTerminal gives for it.
                case (int)RuleConstants.RULE_IDENTIFIER_SysStatusGlobal:
                    return CreateObject(token.Tokens[0]);
                case (int)RuleConstants.RULE_IDENTIFIER_SysStatusError:
                    return CreateObject(token.Tokens[0]);
                case (int)RuleConstants.RULE_IDENTIFIER_SysStatusWarning:
                    return CreateObject(token.Tokens[0]);
                case (int)RuleConstants.RULE_IDENTIFIER_MemorySetPC:
                    return CreateObject(token.Tokens[0]);
                case (int)RuleConstants.RULE_IDENTIFIER_MemoryGlobal:
                    return CreateObject(token.Tokens[0]);
                case (int)RuleConstants.RULE_IDENTIFIER_MemoryCycle:
                    return CreateObject(token.Tokens[0]);
                case (int)RuleConstants.RULE_IDENTIFIER_MemoryLocal:
                    return CreateObject(token.Tokens[0]);
                case (int)RuleConstants.RULE_IDENTIFIER_StatusFrequency:
                    return CreateObject(token.Tokens[0]);
                case (int)RuleConstants.RULE_IDENTIFIER_StatusVariable:
                    return CreateObject(token.Tokens[0]);
                case (int)RuleConstants.RULE_IDENTIFIER_cnTestPoint:
                    return CreateObject(token.Tokens[0]);
                case (int)RuleConstants.RULE_IDENTIFIER_cnTestStability:
                    return CreateObject(token.Tokens[0]);
                case (int)RuleConstants.RULE_IDENTIFIER_cnTestJumpFlag:
                    return CreateObject(token.Tokens[0]);
                case (int)RuleConstants.RULE_IDENTIFIER_cnTestJumpActive:
                    return CreateObject(token.Tokens[0]);
                case (int)RuleConstants.RULE_IDENTIFIER_cnTestTrend:
                    return CreateObject(token.Tokens[0]);
                // A rule id with no case here throws RuleException and stops the tree walk.
                default:
                    throw new RuleException("Unknown rule");
            }
        }
    }
}
