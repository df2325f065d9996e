namespace ModuleConfigurator.Plugins.Common.LogicRules
{
    /// <summary>
    /// Класс для описания операций формулы
    /// </summary>
    public class Operation
    {
        public enum ECode : byte
        {
            Negation = 0,
            BitwiseOr = 1,
            BitwiseXor = 2,
            BitwiseAnd = 3,
            Assign = 4
        }

        /// <summary>
        /// Priority is used only for parenthesizing output text. A higher number means the operator
        /// binds more loosely.
        /// </summary>
        public Operation(ECode code, int priority, string symbol)
        {
            Code = code;
            Priority = priority;
            Symbol = symbol;
        }

        public ECode Code { get; }

        public int Priority { get; }

        public string Symbol { get; }
    }
}
