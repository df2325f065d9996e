/*
 * Loads every top-level .dll in a directory and creates one instance of each class that implements
 * T. A directory that does not exist throws InvalidDataException. A folder with no DLLs gives an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ModuleConfigurator.Interfaces.Plugins
{
	public static class InstanceFromDllCreator<T> where T : class
	{
		public static IEnumerable<T> GetInstancesFromFile(String directory)
		{
			if (!Directory.Exists(directory))
				throw new InvalidDataException("Directory is not exists");
			var dllFileNames = Directory.GetFiles(directory, "*.dll", SearchOption.TopDirectoryOnly);
			var instanceList = new List<T>();
			if (dllFileNames.Length == 0)
				return instanceList;
			foreach (var dllFile in dllFileNames)
			{
				//Operations with the executable library
				try
				{
					var dllFileAssembly = Assembly.LoadFrom(dllFile);
					// If GetTypes throws, the outer catch logs the error and skips the whole
					// assembly.
					foreach (Type type in dllFileAssembly.GetTypes())
					{
						//Class instances
						try
						{
							// Matches only when T is one of the class's interfaces, so T must be
							// an interface. The class needs a public parameterless constructor.
							// Abstract or failing classes are logged and skipped.
							if (type.IsClass && type.GetInterfaces().FirstOrDefault(x => x == typeof(T)) != null)
								instanceList.Add((T)Activator.CreateInstance(type));
						}
						catch (Exception ex)
						{
							Debug.WriteLine(type.Name + " " + ex.Message);
						}
					}
				}
				catch (Exception ex)
				{
					Debug.WriteLine(dllFile + " " + ex.Message);
				}
			}
			return instanceList;
		}
	}
}
