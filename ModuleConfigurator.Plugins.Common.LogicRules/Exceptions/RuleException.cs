using System;

namespace ModuleConfigurator.Plugins.Common.LogicRules.Exceptions
{
    /// <summary>
    /// Raised by LogicRuleParser for a grammar rule it does not know.
    /// </summary>
    public class RuleException : Exception
    {
        public RuleException(string message) : base(message)
        {
        }
    }
}
