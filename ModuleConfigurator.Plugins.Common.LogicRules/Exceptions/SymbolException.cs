using System;

namespace ModuleConfigurator.Plugins.Common.LogicRules.Exceptions
{
    /// <summary>
    /// Raised by LogicRuleParser for a grammar symbol it does not know.
    /// </summary>
    public class SymbolException : Exception
    {
        public SymbolException(string message) : base(message)
        {
        }
    }
}
