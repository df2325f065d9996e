/*
 * Holds a serial port's name and description. Equality and hashing use only Name, so two entries
 * for the same port are equal even if their descriptions differ.
 */
namespace ModuleConfigurator.PortControllers
{
  public class ComPortInfo
  {
    public ComPortInfo(string name, string description)
    {
      this.Name = name;
      this.Description = description;
    }

    public string Name { get; }

    public string Description { get; }

    public override bool Equals(object obj)
    {
      ComPortInfo comPortInfo = obj as ComPortInfo;
      if (comPortInfo == null)
        return false;
      return comPortInfo.Name.Equals(this.Name);
    }

    public override int GetHashCode()
    {
      return this.Name.GetHashCode();
    }
  }
}
