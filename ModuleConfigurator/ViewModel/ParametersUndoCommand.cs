/*
 * Groups several ParameterUndoCommand objects into one ISimpleCommand, so undo and redo apply to
 * all of them in list order.
 */
using System.Collections.Generic;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Properties;

namespace ModuleConfigurator.ViewModel
{
    public class ParametersUndoCommand : ISimpleCommand
    {
        private readonly List<ParameterUndoCommand> parameterCommands;

        public ParametersUndoCommand(List<ParameterUndoCommand> commands)
        {
            parameterCommands = commands;
        }

        public void Undo()
        {
            parameterCommands.ForEach(x => x.Undo());
        }

        public void Redo()
        {
            parameterCommands.ForEach(x => x.Redo());
        }
    }
}
