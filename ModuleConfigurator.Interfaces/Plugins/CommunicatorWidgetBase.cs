/*
 * Base for communicator setting widgets. The static initializer applies a settings string to the
 * widget's communicator through reflection and then refreshes the view. Settings take the form
 * "Name=Value;Name=Value". Each name is looked up as a public property on the communicator's
 * runtime type. Its value is parsed as an enum if the property is one, and otherwise converted
 * with Convert.ChangeType. A bad entry is skipped silently. View wraps the widget in a
 * ContentControl together with the derived class's resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Interfaces.Plugins
{
	public abstract class CommunicatorWidgetBase : ViewModelBase, IPlugin
	{
		public abstract ICommunicator Communicator { get; }

		public abstract String Title { get; }

		public abstract String Name { get; }

		protected abstract ResourceDictionary GetResourceDictionary();

		public static void InitializeCommunicatorWidget(CommunicatorWidgetBase communicatorWidget, ICommunicationInfo communicationInfo)
		{
			if (!String.IsNullOrEmpty(communicationInfo.Settings))
			{
				foreach (var option in communicationInfo.Settings.Split(';'))
				{
					if (String.IsNullOrEmpty(option))
						continue;
					try
					{
						var propertyName = option.Split('=')[0].Trim(' ');
						// Only the text between the first and second '=' is used. An entry without
						// '=' throws here, and the catch below skips it.
						var propertyValueString = option.Split('=')[1].Trim(' ');
						var propertyInfo = communicatorWidget.Communicator.GetType().GetProperty(propertyName);
						if (propertyInfo != null)
						{
							Boolean isValueSet = false;
							object propertyValue = null;
							if (propertyInfo.PropertyType.IsEnum)
							{
								try
								{
									// Enum.Parse is case-sensitive here, and it also accepts
									// numeric text. On failure the code falls through to
									// Convert.ChangeType.
									propertyValue = Enum.Parse(propertyInfo.PropertyType, propertyValueString);
									isValueSet = true;
								}
								catch
								{
								}
							}
							if (!isValueSet)
							{
								try
								{
									propertyValue = Convert.ChangeType(propertyValueString, propertyInfo.PropertyType);
									isValueSet = true;
								}
								catch
								{
								}
							}
							if (isValueSet)
								propertyInfo.SetValue(communicatorWidget.Communicator, propertyValue, null);
						}
					}
					catch
					{
					}
				}
			}
			// Runs even when Settings is empty, so the view always refreshes.
			communicatorWidget.UpdateView();
		}

		public virtual void UpdateView()
		{
		}

		public virtual ECommunicatorWidgetMode DisplayMode { get; set; }

		public virtual Visual View
		{
			get
			{
				// Each get builds a new ContentControl that hosts this same view model.
				var cc = new ContentControl { Focusable = false, Content = this };
				cc.Resources.MergedDictionaries.Add(GetResourceDictionary());
				return cc;
			}
		}
	}
}
