/*
 * An expression-tree node applying assignment or a bitwise OR, XOR or AND to two operands; it only
 * stores them, and Accept passes the node itself to the visitor, which decides what the operation
 * means.
 */
namespace ModuleConfigurator.Plugins.Common.LogicRules.Expressions
{
    public class BinaryExpression : Expression
    {
        public enum EOperation
        {
            Assign,
            BitwiseOr,
            BitwiseXor,
            BitwiseAnd,
        }

        public BinaryExpression(EOperation operation, Expression leftOperand, Expression rightOperand)
        {
            Operation = operation;
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
        }

        public EOperation Operation { get; }

        public Expression LeftOperand { get; }

        public Expression RightOperand { get; }

        public override void Accept(IVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
