namespace ModuleConfigurator.Plugins.Common.LogicRules.Expressions
{
    /// <summary>
    /// A node of a parsed logic rule; a visitor walks the tree through Accept.
    /// </summary>
    public abstract class Expression
    {
        public abstract void Accept(IVisitor visitor);
    }
}
