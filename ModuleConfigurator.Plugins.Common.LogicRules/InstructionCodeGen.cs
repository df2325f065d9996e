/*
 * Encodes a formula tree into 16-bit instruction words by implementing the step methods that
 * CodeGeneratorBase calls during its walk. Each action step appends a word holding only action
 * bits. The operand is filled in afterwards, into the last word written, either by Visit(Variable)
 * for a variable or by PullFromMemory for a saved local memory slot. Local memory is used as a
 * stack counted by memoryIndex: PushToMemory stores into the next free slot, and PullFromMemory
 * names the most recent one. Both counters are set only in the constructor.
 */
using System;
using ModuleConfigurator.Plugins.Common.LogicRules.Expressions;
using ModuleConfigurator.Plugins.Common.LogicRules.Properties;

namespace ModuleConfigurator.Plugins.Common.LogicRules
{
    public class InstructionCodeGen : CodeGeneratorBase
    {
        /// <summary>
        /// Index of the last word written, -1 while none is; InstrNum is this plus one.
        /// </summary>
        private int instrIndex;
        /// <summary>
        /// Number of local memory slots in use, which is also the slot the next push writes.
        /// </summary>
        private byte memoryIndex;

        public InstructionCodeGen()
        {
            memoryIndex = 0;
            instrIndex = -1;
            // Words start at zero. Since IncrInstrIndex stops at index 12, this class never writes
            // the last of the 14 words, which stays 0 and reads as NoAction, ending decoding.
            Instructions = new ushort[MAX_INSTRUCTION_NUM];
        }

        public ushort[] Instructions { get; }

        public int InstrNum => instrIndex + 1;

        public override void Visit(Variable variable)
        {
            // A variable seen before any step, as in a formula that is one variable, gets its own
            // MoveToReg word to carry it.
            if (instrIndex < 0)
            {
                MoveToReg();
            }
            // Keeps the action bits and clears area and index, so a second operand write replaces
            // the first rather than mixing with it.
            Instructions[instrIndex] &= (ushort)EMask.Action;
            switch (variable.Type)
            {
                case Variable.EType.SysStatusGlobal:
                    // Area code goes in bits 6–10 and the index in the low bits: SysStatusError
                    // (2) with index 3 on a BitwiseAnd word gives 0x3000 | 0x80 | 3 = 0x3083.
                    Instructions[instrIndex] |= (ushort) (((int)EData.SysStatusGlobal << (int)EShift.Data) | variable.Index);
                    break;
                case Variable.EType.SysStatusError:
                    Instructions[instrIndex] |= (ushort) (((int)EData.SysStatusError << (int)EShift.Data) | variable.Index);
                    break;
                case Variable.EType.SysStatusWarning:
                    Instructions[instrIndex] |= (ushort) (((int)EData.SysStatusWarning << (int)EShift.Data) | variable.Index);
                    break;
                case Variable.EType.MemorySetPC:
                    Instructions[instrIndex] |= (ushort) (((int)EData.MemorySetPC << (int)EShift.Data) | variable.Index);
                    break;
                case Variable.EType.MemoryGlobal:
                    Instructions[instrIndex] |= (ushort)(((int)EData.MemoryGlobal << (int)EShift.Data) | variable.Index);
                    break;
                case Variable.EType.MemoryCycle:
                    Instructions[instrIndex] |= (ushort) (((int)EData.MemoryCycle << (int)EShift.Data) | variable.Index);
                    break;
                case Variable.EType.MemoryLocal:
                    Instructions[instrIndex] |= (ushort) (((int)EData.MemoryLocal << (int)EShift.Data) | variable.Index);
                    break;
                case Variable.EType.StatusFrequency:
                    Instructions[instrIndex] |= (ushort) (((int)EData.StatusFrequency << (int)EShift.Data) | variable.Index);
                    break;
                case Variable.EType.StatusVariable:
                    Instructions[instrIndex] |= (ushort) (((int)EData.StatusVariable << (int)EShift.Data) | variable.Index);
                    break;
                case Variable.EType.cnTestPoint:
                    Instructions[instrIndex] |= (ushort) (((int)EData.cnTestPoint << (int)EShift.Data) | variable.Index);
                    break;
                case Variable.EType.cnTestStability:
                    Instructions[instrIndex] |= (ushort) (((int)EData.cnTestStability << (int)EShift.Data) | variable.Index);
                    break;
                case Variable.EType.cnTestJumpFlag:
                    Instructions[instrIndex] |= (ushort) (((int)EData.cnTestJumpFlag << (int)EShift.Data) | variable.Index);
                    break;
                case Variable.EType.cnTestJumpActive:
                    Instructions[instrIndex] |= (ushort) (((int)EData.cnTestJumpActive << (int)EShift.Data) | variable.Index);
                    break;
                case Variable.EType.cnTestTrend:
                    Instructions[instrIndex] |= (ushort) (((int)EData.cnTestTrend << (int)EShift.Data) | variable.Index);
                    break;
                // A MemoryPort variable leaves the area and index bits zero.
                case Variable.EType.MemoryPort:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void PullFromMemory()
        {
            // A pull names the slot most recently pushed: after pushes into slots 0 and 1, the
            // first pull writes slot 1 and the next one slot 0. With no slot in use, it throws
            // IndexOutOfRangeException.
            if (memoryIndex > 0)
            {
                --memoryIndex;
                if (instrIndex < 0)
                {
                    MoveToReg();
                }
                Instructions[instrIndex] &= (ushort) EMask.Action;
                Instructions[instrIndex] |= (ushort) (((int) EData.MemoryLocal << (int) EShift.Data) | memoryIndex);
            }
            else
            {
                throw new IndexOutOfRangeException(Resources.StackEmpty);
            }
        }

        protected override void PushToMemory()
        {
            // Allows slots 0–15. The word is written with the current count as its slot before the
            // count grows, so the first push writes (2 << 11) | (7 << 6) | 0 = 0x11C0.
            if (memoryIndex < MAX_MEMORY_CAPACITY)
            {
                IncrInstrIndex();
                Instructions[instrIndex] = (ushort) (((int)EAction.MoveRegToMem << (int)EShift.Action) | ((int)EData.MemoryLocal << (int)EShift.Data) | memoryIndex);
                ++memoryIndex;
            }
            else
            {
                throw new IndexOutOfRangeException(Resources.StackOverflow);
            }
        }

        protected override void MoveToReg()
        {
            DoAction(EAction.MoveToReg);
        }

        protected override void Assign()
        {
            // Assignment is a MoveRegToMem word; its target is written as the operand by the
            // Visit(Variable) that follows.
            DoAction(EAction.MoveRegToMem);
        }

        protected override void BitwiseOr()
        {
            DoAction(EAction.BitwiseOr);
        }

        protected override void BitwiseXor()
        {
            DoAction(EAction.BitwiseXor);
        }

        protected override void BitwiseAnd()
        {
            DoAction(EAction.BitwiseAnd);
        }

        protected override void Negate()
        {
            DoAction(EAction.Negation);
        }

        private void DoAction(EAction eAction)
        {
            IncrInstrIndex();
            // A new word carries only the action; its area and index stay zero until an operand is
            // written.
            Instructions[instrIndex] = (ushort)((int)eAction << (int)EShift.Action);
        }

        private void IncrInstrIndex()
        {
            // Allows indexes 0 to 12, so at most 13 words; the step after that throws
            // IndexOutOfRangeException.
            if (instrIndex < MAX_INSTRUCTION_NUM - 2)
            {
                ++instrIndex;
            }
            else
            {
                throw new IndexOutOfRangeException(Resources.LongLogicRule);
            }
        }
    }
}
