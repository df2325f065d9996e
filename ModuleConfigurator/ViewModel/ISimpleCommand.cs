/*
 * A step that can be undone and then redone.
 */
namespace ModuleConfigurator.ViewModel
{
    public interface ISimpleCommand
    {
        void Undo();
        void Redo();
    }
}
