using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace ModuleConfigurator.Plugins.Common.LogicRules
{
    /// <summary>
    /// Представляет дизассемблер кода операций модуля API
    /// преобразующий команды модуля в строку логического выражения
    /// </summary>
    public class Decompiler : CodeInterpreter
    {
        private const string ParenthesisTemplate = "({0})";
        private const string UnaryActionTemplate = "{0}{1}";
        /// <summary>
        /// Arguments are passed symbol first, so {1} and {2} place the current text and the operand
        /// on either side: symbol "|" with "a" and "b" gives "a | b".
        /// </summary>
        private const string BinaryActionTemplate = "{1} {0} {2}";

        private static readonly SortedDictionary<Operation.ECode, Operation> CodeOperation;

        static Decompiler()
        {
            // A lower priority number binds tighter: And (1) groups before Or and Xor (2), and
            // Assign (3) is loosest. Negation at 0 is never wrapped by another negation, so "!!a"
            // needs no parentheses.
            CodeOperation = new SortedDictionary<Operation.ECode, Operation>
            {
                { Operation.ECode.Assign,     new Operation(Operation.ECode.Assign,      3, "->") },
                { Operation.ECode.BitwiseOr,  new Operation(Operation.ECode.BitwiseOr,   2, "|")  },
                { Operation.ECode.BitwiseXor, new Operation(Operation.ECode.BitwiseXor,  2, "^")  },
                { Operation.ECode.BitwiseAnd, new Operation(Operation.ECode.BitwiseAnd,  1, "&")  },
                { Operation.ECode.Negation,   new Operation(Operation.ECode.Negation,    0, "!")  }
            };
        }

        private readonly CultureInfo culture;
        /// <summary>
        /// Saved formula texts with the last saved on top; it stands in for local memory, so the
        /// slot index in an instruction is not consulted.
        /// </summary>
        private readonly Stack<string> stack;
        private byte operandIndex;
        private EAction action;
        private EData operandType;
        /// <summary>
        /// Priority of the operator that produced the current Formula. A following operator with a
        /// lower number, or a binary one with the same number, wraps Formula in parentheses.
        /// </summary>
        private int lastPriority;

        public Decompiler()
        {
            stack = new Stack<string>();
            Formula = null;
            culture = new CultureInfo("en-US");
        }

        public string Formula { get; private set; }

        /// <summary>
        /// Drops the top saved text; Stack.Pop throws InvalidOperationException when nothing is
        /// saved.
        /// </summary>
        protected override void PullFromMemory()
        {
            stack.Pop();
        }

        /// <summary>
        /// Saves the text built so far so a later local memory operand can use it.
        /// </summary>
        protected override void PushToMemory()
        {
            stack.Push(Formula);
        }

        protected override void MoveToReg()
        {
            // A freshly loaded operand is a single term, so it counts as the tightest priority and
            // is never wrapped by the next operator.
            lastPriority = 0;
            Formula = GetOperand(operandType, operandIndex);
        }

        protected override void Assign()
        {
            DoBinaryOperation(Operation.ECode.Assign);
        }

        protected override void BitwiseOr()
        {
            DoBinaryOperation(Operation.ECode.BitwiseOr);
        }

        protected override void BitwiseXor()
        {
            DoBinaryOperation(Operation.ECode.BitwiseXor);
        }

        protected override void BitwiseAnd()
        {
            DoBinaryOperation(Operation.ECode.BitwiseAnd);
        }

        protected override void Negate()
        {
            Formula = string.Format(UnaryActionTemplate, 
                CodeOperation[Operation.ECode.Negation].Symbol, WrapToParenthesis(Operation.ECode.Negation));
            // After negation the text binds as tightly as a single term, e.g. "a | b" negated
            // gives "!(a | b)", and a following "& c" adds no parentheses.
            lastPriority = CodeOperation[Operation.ECode.Negation].Priority;
        }

        public void Decompile(ushort[] arInstructions)
        {
            Debug.Assert(arInstructions != null);
            // Each call starts a new formula, so an empty array or one that begins with an end
            // word leaves Formula null; the saved-text stack is not cleared here.
            Formula = null;
            lastPriority = 0;
            // Stops at the array end or at the first word whose action field is EndOperation (31)
            // or NoAction (0), so a zero word ends a shorter program.
            for (int i = 0; i < arInstructions.Length && (arInstructions[i] & (int)EMask.Action) >> (int)EShift.Action != (int)EAction.EndOperation
                && (arInstructions[i] & (int)EMask.Action) >> (int)EShift.Action != (int)EAction.NoAction; ++i)
            {
                // Bits 11–15 hold the action, bits 6–10 the operand area and bits 0–5 the index:
                // 0x3083 decodes to action 6 (BitwiseAnd), area 2 (SysStatusError) and index 3,
                // giving "& sysER.3".
                action = (EAction)(((arInstructions[i] & (int)EMask.Action) >> (int)EShift.Action) & 0xFF);
                operandType = (EData)(((arInstructions[i] & (int)EMask.Data) >> (int)EShift.Data) & 0xFF);
                operandIndex = (byte)(arInstructions[i] & (int)EMask.Index);
                switch (action)
                {
                    case EAction.NoAction:
                        break;
                    case EAction.EndOperation:
                        break;
                    case EAction.MoveToReg:
                        MoveToReg();
                        break;
                    case EAction.MoveRegToMem:
                        // A store into global memory is shown as an assignment, e.g. "a | b ->
                        // memGL.2", and nothing is saved on the stack.
                        if (EData.MemoryGlobal == operandType)
                        {
                            Assign();
                        }
                        else
                        {
                            // A store into cycle memory is shown as an assignment and the
                            // resulting text is also pushed; any other area only pushes the
                            // current text.
                            if (EData.MemoryCycle == operandType)
                            {
                                Assign();
                            }
                            PushToMemory();
                        }
                        break;
                    case EAction.Negation:
                        Negate();
                        break;
                    case EAction.BitwiseOr:
                        BitwiseOr();
                        break;
                    case EAction.BitwiseAnd:
                        BitwiseAnd();
                        break;
                    case EAction.BitwiseXor:
                        BitwiseXor();
                        break;
                    // Action codes that EAction does not name, such as 3 or 8 to 30, stop decoding
                    // with ArgumentOutOfRangeException.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void DoBinaryOperation(Operation.ECode opCode)
        {
            // C# evaluates arguments left to right, so WrapToParenthesis reads Formula before
            // GetOperand, which may pop the stack. For example, Formula "a", saved "b ^ c" and a
            // BitwiseAnd on local memory give "a & (b ^ c)".
            Formula = string.Format(BinaryActionTemplate, 
                CodeOperation[opCode].Symbol, WrapToParenthesis(opCode), GetOperand(operandType, operandIndex));
            lastPriority = CodeOperation[opCode].Priority;
        }

        /// <summary>
        /// Uses the priority left by the previous step to decide whether the current text must be
        /// wrapped before opCode applies. Formula "a &amp; b" (1) under Or (2) stays bare, giving
        /// "a &amp; b | c". Formula "a | b" (2) under And (1) becomes "(a | b) &amp; c".
        /// </summary>
        private string WrapToParenthesis(Operation.ECode opCode)
        {
            // The parser nests operators of one level on the right, so a binary operator wraps a
            // left side of its own level too: "(a ^ b) | c" parses back as it was compiled.
            return lastPriority > CodeOperation[opCode].Priority
                            || (lastPriority == CodeOperation[opCode].Priority && opCode != Operation.ECode.Negation)
                            ? (string.Format(ParenthesisTemplate, Formula) )
                            : Formula;
        }

        /// <summary>
        /// Формирует операнд для формулы
        /// </summary>
        /// <param name="operand">тип операнда</param>
        /// <param name="index">индекс операнда</param>
        private string GetOperand(EData operand, byte index)
        {
            string formula;
            switch (operand)
            {
                case EData.NoData:
                    formula = "";
                    break;
                case EData.MemoryLocal:
                    // The saved text is always wrapped and popped at once, so each local memory
                    // operand consumes one push. The instruction's index is ignored, and Peek
                    // throws InvalidOperationException when nothing is saved.
                    formula = (string.Format(ParenthesisTemplate, stack.Peek()));
                    PullFromMemory();
                    break;
                case EData.SysStatusGlobal:
                    formula = (string.Format("sysGL.{0}", index));
                    break;
                case EData.SysStatusError:
                    formula = (string.Format("sysER.{0}", index));
                    break;
                case EData.SysStatusWarning:
                    formula = (string.Format("sysWR.{0}", index));
                    break;
                case EData.MemorySetPC:
                    formula = (string.Format("memPC.{0}", index));
                    break;
                case EData.MemoryGlobal:
                    formula = (string.Format("memGL.{0}", index));
                    break;
                case EData.MemoryCycle:
                    formula = (string.Format("memCY.{0}", index));
                    break;
                case EData.StatusFrequency:
                    formula = (string.Format("stFREQ.{0}", index));
                    break;
                case EData.StatusVariable:
                    formula = (string.Format("stVAR.{0}", index));
                    break;
                case EData.cnTestPoint:
                    formula = (string.Format("cnTP.{0}", index));
                    break;
                case EData.cnTestStability:
                    formula = (string.Format("cnST.{0}", index));
                    break;
                case EData.cnTestJumpFlag:
                    formula = (string.Format("cnJF.{0}", index));
                    break;
                case EData.cnTestJumpActive:
                    formula = (string.Format("cnJA.{0}", index));
                    break;
                case EData.cnTestTrend:
                    formula = (string.Format("cnLT.{0}", index));
                    break;
                // Area codes 15 to 31 fit the 5-bit field but have no name here, so they throw.
                default:
                    throw new ArgumentOutOfRangeException("operand", operand, null);
            }
            return formula;
        }
    }
}
