using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using D = JALDATIX.Plugin.Discoverer;

namespace JALDATIX.Kernel.Plugin
{
    /// <summary>
    /// The info layer's view of the discoverer that the manager's loader holds: discovery goes to
    /// it, then the layer recomputes once the loader has.
    /// </summary>
    internal class PluginDiscoverer : IPluginDiscoverer
    {
        readonly PluginInfoLayer _layer;

        public PluginDiscoverer( PluginInfoLayer layer )
        {
            _layer = layer;
        }

        IPluginDiscoverer Real
        {
            get { return _layer.Manager.PluginLoader.Discoverer; }
        }

        public event EventHandler DiscoverDone
        {
            add { Real.DiscoverDone += value; }
            remove { Real.DiscoverDone -= value; }
        }

        /// <summary>
        /// The real discoverer's end of discovery makes the loader recompute; the layer follows.
        /// </summary>
        public void Discover( DirectoryInfo dir, bool recursive )
        {
            Real.Discover( dir, recursive );
            _layer.PluginDiscovererChanged( Real.PluginOrServiceAssemblies );
        }

        public IReadOnlyCollection<IAssemblyInfo> AllAssemblies
        {
            get { return Real.AllAssemblies; }
        }

        public IReadOnlyCollection<IAssemblyInfo> PluginOrServiceAssemblies
        {
            get { return Real.PluginOrServiceAssemblies; }
        }

        internal IEnumerable<IAssemblyInfo> PluginAssemblies
        {
            get { return Real.PluginOrServiceAssemblies; }
        }

        public IReadOnlyCollection<D.IPluginInfo> Plugins
        {
            get { return Real.Plugins; }
        }

        public IReadOnlyCollection<D.IServiceInfo> Services
        {
            get { return Real.Services; }
        }

        public D.IPluginInfo FindPlugin( Guid pluginId )
        {
            return Real.FindPlugin( pluginId );
        }

        /// <summary>
        /// Finds a type in the discovered assembly of that name.
        /// </summary>
        internal Type ResolveType( string typeName, string assemblyName, bool throwOnError )
        {
            string name = new AssemblyName( assemblyName ).Name;
            foreach( IAssemblyInfo a in Real.AllAssemblies )
            {
                if( a.LoadError == null && new AssemblyName( a.AssemblyFullName ).Name == name )
                {
                    return Assembly.LoadFrom( a.FileName ).GetType( typeName, throwOnError );
                }
            }
            if( throwOnError ) throw new TypeLoadException( String.Format( "No discovered assembly named '{0}'.", assemblyName ) );
            return null;
        }
    }
}
