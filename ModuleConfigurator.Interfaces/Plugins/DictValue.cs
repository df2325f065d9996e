/*
 * A bindable value holder. Every set raises PropertyChanged and then the optional callback, even
 * when the value is unchanged. The parameterless constructor leaves no callback.
 */
using System;
using ModuleConfigurator.Common.MVVM;

namespace ModuleConfigurator.Interfaces.Plugins
{
	public class DictValue<T> : ViewModelBase
	{
		private readonly Action valueChanged;

		public DictValue()
		{
		}

		public DictValue(Action valueChanged)
		{
			this.valueChanged = valueChanged;
		}

		private T value;

		public T Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
				RaisePropertyChanged(nameof(Value));
				valueChanged?.Invoke();
			}
		}
	}
}
