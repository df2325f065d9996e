/*
 * Identifies a serial port by Name and carries a Description for display; equality and hash code
 * use Name alone, so two entries with the same port name but different descriptions compare equal.
 */
using System;

namespace ModuleConfigurator.PortControllers
{
    public class ComPortInfo
    {
        public ComPortInfo(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public override bool Equals(Object obj)
        {
            var comPortInfo = obj as ComPortInfo;
            if (comPortInfo == null) return false;
            return comPortInfo.Name.Equals(Name);
        }
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }
}
