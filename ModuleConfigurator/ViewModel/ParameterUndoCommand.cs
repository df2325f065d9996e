/*
 * Records one parameter value change as an undoable step: it keeps the owning ParameterViewModel
 * with the values before and after the change. Undo and Redo each select the parameter's group,
 * write the matching value into the parameter and refresh its editor, without calling
 * addCommandAction themselves.
 */
using ModuleConfigurator.Common.MVVM;

namespace ModuleConfigurator.ViewModel
{
    /// <summary>
    /// Команда отмены для ParameterViewModel
    /// </summary>
    public class ParameterUndoCommand : ISimpleCommand
    {
        private readonly ParameterViewModel _parameter;

        private readonly object _redoValue;

        private readonly object _undoValue;

        public ParameterUndoCommand(ParameterViewModel parameter, object undoValue, object redoValue)
        {
            _parameter = parameter;
            _undoValue = undoValue;
            _redoValue = redoValue;
        }

        public void Undo()
        {
            _parameter.GroupViewModel.IsSelected = true;
            _parameter.Parameter.CurrentValue = _undoValue;
            _parameter.UpdateValueEditor();
        }

        public void Redo()
        {
            _parameter.GroupViewModel.IsSelected = true;
            _parameter.Parameter.CurrentValue = _redoValue;
            _parameter.UpdateValueEditor();
        }
    }
}
