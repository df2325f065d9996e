/*
 * An expression-tree node holding one operand and its operation, negation being the only one;
 * Accept passes the node to the visitor, which decides whether to walk the operand.
 */
namespace ModuleConfigurator.Plugins.Common.LogicRules.Expressions
{
    public class UnaryExpression : Expression
    {
        public enum EOperation
        {
            Negation,
        }

        public UnaryExpression(EOperation operation, Expression operand)
        {
            Operation = operation;
            Operand = operand;
        }

        public EOperation Operation { get; }

        public Expression Operand { get; }

        public override void Accept(IVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
