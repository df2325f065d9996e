/*
 * Lists the user rights the configurator tells apart, as two values.
 */
using ModuleConfigurator.Interfaces;

namespace ModuleConfigurator {
    public enum EUserRight {
        PrivateWriteAccessParametersWriteToModule,
        ModuleDebugger
    }
}
