/*
 * Finds IPlugin exports with MEF in the plugins and plugins/communicators folders beside the
 * assembly, and hands out new instances of them. The composed objects act only as prototypes.
 * Callers get fresh objects created by Activator from each prototype's runtime type, so plugin
 * types need a public parameterless constructor. The host is built on first use, and LoadPlugins
 * replaces it, which rescans the folders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using ModuleConfigurator.Interfaces.Plugins;

namespace ModuleConfigurator
{
    public class PluginHost
    {
        private static PluginHost pluginHost;

        private static PluginHost Instance => pluginHost ?? (pluginHost = new PluginHost());

        public static void LoadPlugins() =>
            pluginHost = new PluginHost();

        public static T GetNewPluginInstanceByName<T>(string name) where T : class
        {
            if (string.IsNullOrEmpty(name))
                return null;

            // Names must match exactly, and the first match wins when names repeat.
            IPlugin plugin = Instance.Plugins.ToList().Find(x => x.Name == name);
            if (plugin == null)
                return null;

            // A plugin whose type is not T makes this cast throw, whereas an unknown name returns
            // null.
            return (T)Activator.CreateInstance(plugin.GetType());
        }

        /// <summary>
        /// Creates one new instance for each export whose prototype is a T.
        /// </summary>
        public static List<T> GetNewPluginInstancesByType<T>() =>
            Instance.Plugins
                .Where(x => x is T)
                .Select(plugin => (T)Activator.CreateInstance(plugin.GetType()))
                .ToList();

        private PluginHost()
        {
            AggregateCatalog catalog = new AggregateCatalog();
            catalog.Catalogs.Add(new DirectoryCatalog(Path.Combine(AssemblyDirectory, "plugins", "communicators")));
            catalog.Catalogs.Add(new DirectoryCatalog(Path.Combine(AssemblyDirectory, "plugins")));
            CompositionContainer container = new CompositionContainer(catalog);
            // Fills Plugins from both catalogs; the subfolder is added separately because a
            // DirectoryCatalog does not search subdirectories.
            container.ComposeParts(this);
        }

        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a URI, so taking its path and unescaping it yields a file path; for
                // example, %20 becomes a space.
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        [ImportMany(typeof(IPlugin))]
        internal IEnumerable<IPlugin> Plugins { get; private set; }
    }
}
