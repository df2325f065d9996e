/*
 * Callbacks for walking a logic expression tree, one per node kind.
 */
namespace ModuleConfigurator.Plugins.Common.LogicRules.Expressions
{
    public interface IVisitor
    {        
        void Visit(UnaryExpression expression);        
        void Visit(BinaryExpression expression);
        void Visit(Variable variable);
    }
}
