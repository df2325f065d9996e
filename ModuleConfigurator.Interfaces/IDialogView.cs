/*
 * A dialog that raises Closed when it closes.
 */
using System;

namespace ModuleConfigurator.Interfaces
{
    public interface IDialogView
    {
        event Action Closed;
    }
}
