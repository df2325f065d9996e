namespace ModuleConfigurator.Interfaces.Communicators
{
    /// <summary>
    /// The queue order follows the declared member order, not the names: the first is served
    /// first.
    /// </summary>
    public enum ECommunicatorRequestPriority
    {
        System,
        VeryHigh,
        High,
        Normal,
        Low
    }
}
