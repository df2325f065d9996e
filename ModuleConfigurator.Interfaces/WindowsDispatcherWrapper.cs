/*
 * Wraps a WPF Dispatcher behind IDispatcher, with null checks and a thread test. The parameterless
 * constructor binds to Dispatcher.CurrentDispatcher, the dispatcher of the thread that constructs
 * it.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace ModuleConfigurator.Interfaces
{
	public class WindowsDispatcherWrapper : IDispatcher
	{
		public Dispatcher WindowsDispatcher { get; }

		public WindowsDispatcherWrapper(Dispatcher dispatcher)
		{
			WindowsDispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
		}

		public WindowsDispatcherWrapper()
		{
			WindowsDispatcher = Dispatcher.CurrentDispatcher;
		}

		public void BeginInvoke(Action action)
		{
			if (action == null) throw new ArgumentNullException(nameof(action));
			// Queues the action and returns without waiting, unlike Invoke, which blocks until the
			// action has run on the dispatcher thread.
			WindowsDispatcher.BeginInvoke(action);
		}

		public void Invoke(Action action)
		{
			if (action == null) throw new ArgumentNullException(nameof(action));
			WindowsDispatcher.Invoke(action);
		}

		/// <summary>
		/// True when the calling thread's managed ID differs from the dispatcher thread's ID.
		/// </summary>
		public bool IsInvokeRequired => !WindowsDispatcher.Thread.ManagedThreadId.Equals(Thread.CurrentThread.ManagedThreadId);

		public Thread Thread => WindowsDispatcher.Thread;

		public Dispatcher Dispatcher => WindowsDispatcher;

	}
}
