/*
 * Progress and outcome of a scan: the modules found, a progress value, cancel, error and success
 * flags, and a Cancel method.
 */
using System.Collections.Generic;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Interfaces.ModuleScanner
{
    public interface IScanningState
    {
        IEnumerable<IModuleLayout> FoundModules { get; }

        int Progress { get; }

        bool IsCanceled { get; }

        bool IsError { get; }

        string ErrorMessage { get; }

        bool IsSuccess { get; }

        void Cancel();
    }
}
