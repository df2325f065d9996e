/*
 * Wraps a WPF Dispatcher: whether a call must be marshalled, the dispatcher's thread, and
 * synchronous or queued invocation.
 */
using System.Threading;
using System.Windows.Threading;

namespace ModuleConfigurator.Interfaces
{
    public interface IDispatcher
    {
        bool IsInvokeRequired { get; }

        Thread Thread { get; }

        Dispatcher Dispatcher { get; }

        void BeginInvoke(System.Action action);

        void Invoke(System.Action action);
    }
}
