/*
 * Finds plugin types with MEF by scanning the plugins folder and its communicators subfolder next
 * to the executable, and hands out fresh instances of them. The composed IPlugin objects serve
 * only as templates: lookups by name or by type create a new object of each match's type through
 * its parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using ModuleConfigurator.Interfaces.Plugins;

namespace ModuleConfigurator
{
    public class PluginHost
    {
        static PluginHost pluginHost;
        /// <summary>
        /// Composes on first access when LoadPlugins has not run yet.
        /// </summary>
        static PluginHost Instance => pluginHost ?? (pluginHost = new PluginHost());

        
        [ImportMany(typeof(IPlugin))]
        internal IEnumerable<IPlugin> Plugins { get; private set; }

        

        public static void LoadPlugins()
        {
            // Each call rescans the folders and replaces the composed instance, so plugins added
            // since the last scan are found.
            pluginHost = new PluginHost();
        }


        public static T GetNewPluginInstanceByName<T>(string name)where T:class
        {
            if (string.IsNullOrEmpty(name))
                return null;

            var plugin = Instance.Plugins.ToList().Find(x => x.Name == name);
            // The first plugin whose Name matches exactly wins; no match gives null, and the cast
            // throws if the match is not a T.
            return plugin != null ? (T)Activator.CreateInstance(plugin.GetType()) : default(T);
        }

        public static List<T> GetNewPluginInstancesByType<T>()
        {
            return Instance.Plugins
                .Where(x => x is T)
                .Select(plugin => (T) Activator.CreateInstance(plugin.GetType()))
                .ToList();
        }
        
        private PluginHost()
        {
            var communicatorDirectory =Path.Combine(AssemblyDirectory, "plugins", "communicators");
            var pluginDirectory = Path.Combine(AssemblyDirectory, "plugins");
            // A DirectoryCatalog throws on a missing folder.
            Directory.CreateDirectory(communicatorDirectory);

            var catalog = new AggregateCatalog
            {
                Catalogs =
                {
                    new DirectoryCatalog(communicatorDirectory),
                    new DirectoryCatalog(pluginDirectory)
                }
            };

            var container = new CompositionContainer(catalog);

            try
            {
                // If composition fails, the error is shown and the host holds no plugins, so
                // later lookups find none instead of throwing.
                container.ComposeParts(this);
            }
            catch (Exception e)
            {
                Plugins = Enumerable.Empty<IPlugin>();
                MessageBox.Show(e.Message);
            }
        }


        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a URI, so its escaped path is decoded, for example %20 back to a
                // space, before the folder is taken.
                return Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
            }
        }
    }
}
