/*
 * A leaf node of the logic-rule expression tree: its area kind and byte index are fixed at
 * construction. Accept passes the node to the visitor's Variable overload and visits no children.
 */
namespace ModuleConfigurator.Plugins.Common.LogicRules.Expressions
{
    /// <summary>
    /// One bit of a module register, such as sysGL.3: the register area and the bit number.
    /// </summary>
    public sealed class Variable : Expression
    {
        public enum EType
        {
            SysStatusGlobal,
            SysStatusError,
            SysStatusWarning,
            MemorySetPC,
            MemoryGlobal,
            MemoryCycle,
            MemoryLocal,
            StatusFrequency,
            StatusVariable,
            cnTestPoint,
            cnTestStability,
            cnTestJumpFlag,
            cnTestJumpActive,
            cnTestTrend,
            MemoryPort,
        }

        public Variable(EType type, byte index)
        {
            Type = type;
            Index = index;
        }

        public EType Type { get; }

        /// <summary>
        /// Being a byte, the bit number can only run from 0 to 255.
        /// </summary>
        public byte Index { get; }

        public override void Accept(IVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
