namespace ModuleConfigurator.Interfaces.Communicators
{
    /// <summary>
    /// The queue order follows the declared member order, not the names.
    /// </summary>
    public enum ECommunicatorRequestPriority
    {
        High,
        Low,
        Normal
    }
}
