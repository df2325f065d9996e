using Calvotro.ModuleConfigurator.Interfaces;

namespace Calvotro.ModuleConfigurator {
    /// <summary>
    /// Rights that gate privileged actions.
    /// </summary>
    public enum EUserRight {
        PrivateWriteAccessParametersWriteToModule,
        ModuleDebugger
    }
}
