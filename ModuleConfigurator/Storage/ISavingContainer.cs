/*
 * Holds a save's model, version and comment texts and its group names. The list has no setter, so
 * callers fill it in place.
 */
using System.Collections.Generic;

namespace ModuleConfigurator.Storage
{
    public interface ISavingContainer
    {
        string Model { get; set;}
        string Version { get; set; }
        string Comment { get; set; }
        List<string> GroupNames { get; }
    }
}
