/*
 * States of a module scan: running, cancelled, failed or succeeded.
 */
namespace ModuleConfigurator.Interfaces.ModuleScanner
{
    public enum EScanState
    {
        InProcess,
        IsCanceled,
        IsError,
        IsSuccess
    }
}
