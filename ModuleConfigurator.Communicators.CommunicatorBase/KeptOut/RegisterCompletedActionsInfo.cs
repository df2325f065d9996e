/*
 * Counts the completed parts of one register that is split across groups. IsAllActionsCompleted
 * holds only while the count equals ActionsAmount exactly, for example after the third of three
 * parts.
 */
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Communicators.CommunicatorBase
{
  public class RegisterCompletedActionsInfo
  {
    private int currentCompletedAction = 0;

    public RegisterCompletedActionsInfo(IRegister register, int actionsAmount)
    {
      Register = register;
      ActionsAmount = actionsAmount;
    }

    public IRegister Register { get; }

    public int ActionsAmount { get; }

    public bool IsAllActionsCompleted => currentCompletedAction == ActionsAmount;

    public void PerformAction()
    {
      currentCompletedAction++;
    }
  }
}
