/*
 * Counts the successful packets for one register that was split into ActionsAmount parts. The
 * queue loop calls PerformAction once per successful packet, and IsAllActionsCompleted turns true
 * only on exact equality, for example after the second of two.
 */
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Communicators.CommunicatorBase
{
    public class RegisterCompletedActionsInfo
    {
        private int currentCompletedAction;

        public RegisterCompletedActionsInfo(IRegister register, int actionsAmount)
        {
            Register = register;
            ActionsAmount = actionsAmount;
        }

        public IRegister Register { get; }
        public int ActionsAmount { get; }

        public bool IsAllActionsCompleted
        {
            get { return currentCompletedAction == ActionsAmount; }
        }

        public void PerformAction()
        {
            currentCompletedAction++;
        }
    }
}
