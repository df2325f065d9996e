/*
 * Records one parameter value change as an undoable step. It keeps the values before and after the
 * change, and Undo or Redo selects the parameter's group, writes the matching value into the
 * parameter and refreshes its editor.
 */
using ModuleConfigurator.DefaultPlugins;

namespace ModuleConfigurator.ViewModel
{
	public class ParameterUndoCommand : ISimpleCommand
	{
		readonly ParameterViewModel parameter;
		readonly object redoValue;
		readonly object undoValue;

		public ParameterUndoCommand(ParameterViewModel parameter, object undoValue, object redoValue)
		{
			this.parameter = parameter;
			this.undoValue = undoValue;
			this.redoValue = redoValue;
		}

		#region Implementation of ISimpleCommand

		public void Undo()
		{
			this.parameter.GroupViewModel.IsSelected = true;
			this.parameter.Parameter.CurrentValue = this.undoValue;
			this.parameter.UpdateValueEditor();
		}

		public void Redo()
		{
			this.parameter.GroupViewModel.IsSelected = true;
			this.parameter.Parameter.CurrentValue = this.redoValue;
			this.parameter.UpdateValueEditor();
		}

		#endregion
	}
}
