/*
 * Carries a parameter's module value and current value together, with two flags telling a handler
 * which of the two changed in the event being raised.
 */
using System;

namespace ModuleConfigurator.Interfaces.Configurations
{
	public class ValueChangedEventArgs : EventArgs
	{
		public ValueChangedEventArgs(object moduleValue, object currentValue, bool isModuleValueChanged, bool isCurrentValueChanged)
		{
			ModuleValue = moduleValue;
			CurrentValue = currentValue;
			IsModuleValueChanged = isModuleValueChanged;
			IsCurrentValueChanged = isCurrentValueChanged;
		}

		public Boolean IsModuleValueChanged { get; }
		public Boolean IsCurrentValueChanged { get; }

		public Object ModuleValue { get; }

		public Object CurrentValue { get; }
	}
}
