using System;
using System.Collections.Generic;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.ViewModel
{
    /// <summary>
    /// Data types the debugger and the parameter analysis offer for raw registers; the first is
    /// the default.
    /// </summary>
    public static class ModuleDebuggerConstants
    {
        public static IEnumerable<Tuple<string, EBaseType>> DataTypeSource { get; } = new List<Tuple<string, EBaseType>>
        {
            Tuple.Create("UInt16", EBaseType.Ushort),
            Tuple.Create("Int16", EBaseType.Short),
            Tuple.Create("UInt32", EBaseType.Ulong),
            Tuple.Create("Int32", EBaseType.Long),
            Tuple.Create("Float", EBaseType.Float),
            Tuple.Create("UInt8", EBaseType.Byte)
        };
    }
}
