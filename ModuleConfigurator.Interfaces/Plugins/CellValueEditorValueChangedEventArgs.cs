/*
 * Carries the text that CellValueEditorBase passes to its ValueChanged event.
 */
using System;

namespace ModuleConfigurator.Interfaces.Plugins
{
	public class CellValueEditorValueChangedEventArgs : EventArgs
	{
		public CellValueEditorValueChangedEventArgs(String stringValue)
		{
			StringValue = stringValue;
		}

		public String StringValue { get; }
	}
}
