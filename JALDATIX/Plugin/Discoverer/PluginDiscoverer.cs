/*
 * Turns a folder of dll files into assembly, plugin and service infos. Discover empties all four
 * collections and processes every file. From the assemblies that hold plugins or services, it
 * gathers the services by type and the newest plugin of each id. It then links each kept plugin to
 * the gathered services and raises DiscoverDone. Results stay until the next Discover.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CK.Core;
using JALDATIX.Kernel.Plugin;

namespace JALDATIX.Plugin.Discoverer
{
    /// <summary>
    /// Loads each assembly of a folder, lists the newest version of each plugin and links every
    /// service reference and service to one <see cref="ServiceInfo"/> per service type.
    /// </summary>
    public class PluginDiscoverer : IPluginDiscoverer
    {
        readonly List<IAssemblyInfo> _assemblies;
        readonly List<IAssemblyInfo> _pluginOrServiceAssemblies;
        /// <summary>
        /// One entry per plugin id; the version test in the merge below decides which discovered
        /// plugin holds it.
        /// </summary>
        readonly Dictionary<Guid, PluginDiscoveredInfo> _plugins;
        /// <summary>
        /// A service type found in two assemblies keeps the info of the assembly processed last.
        /// </summary>
        readonly Dictionary<Type, ServiceInfo> _services;

        public event EventHandler DiscoverDone;

        public PluginDiscoverer()
        {
            _assemblies = new List<IAssemblyInfo>();
            _pluginOrServiceAssemblies = new List<IAssemblyInfo>();
            _plugins = new Dictionary<Guid, PluginDiscoveredInfo>();
            _services = new Dictionary<Type, ServiceInfo>();
        }

        public IReadOnlyCollection<IAssemblyInfo> AllAssemblies
        {
            get { return _assemblies; }
        }

        public IReadOnlyCollection<IAssemblyInfo> PluginOrServiceAssemblies
        {
            get { return _pluginOrServiceAssemblies; }
        }

        public IReadOnlyCollection<IPluginInfo> Plugins
        {
            get { return new ReadOnlyCollectionAdapter<IPluginInfo, PluginDiscoveredInfo>( _plugins.Values ); }
        }

        public IReadOnlyCollection<IServiceInfo> Services
        {
            get { return new ReadOnlyCollectionAdapter<IServiceInfo, ServiceInfo>( _services.Values ); }
        }

        public IPluginInfo FindPlugin( Guid pluginId )
        {
            PluginDiscoveredInfo p;
            return _plugins.TryGetValue( pluginId, out p ) ? p : null;
        }

        public void Discover( DirectoryInfo dir, bool recursive )
        {
            _assemblies.Clear();
            _pluginOrServiceAssemblies.Clear();
            _plugins.Clear();
            _services.Clear();
            foreach( FileInfo f in dir.GetFiles( "*.dll", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly ) )
            {
                // Every file goes into the full list, even one whose load failed; only those with
                // plugins or services go on to the merge.
                PRIVOLIAPluginAssemblyInfo a = PRIVOLIAPluginAssemblyInfo.DoProcess( f );
                _assemblies.Add( a );
                if( a.HasPluginsOrServices ) _pluginOrServiceAssemblies.Add( a );
            }
            foreach( PRIVOLIAPluginAssemblyInfo a in _pluginOrServiceAssemblies )
            {
                foreach( ServiceInfo s in a.Services ) _services[s.Service] = s;
                foreach( PluginDiscoveredInfo p in a.Plugins )
                {
                    // As the info layer does: an older version gives way, an equal one found later wins.
                    PluginDiscoveredInfo old;
                    // A plugin without Info is skipped. With version 1.0 held, a later 1.0 or 2.0
                    // replaces it, while a later 0.9 is dropped.
                    if( p.Info != null && ( !_plugins.TryGetValue( p.Info.PluginId, out old ) || old.Info.Version <= p.Info.Version ) )
                    {
                        _plugins[p.Info.PluginId] = p;
                    }
                }
            }
            // Linking waits until every assembly is merged, so a reference to a service of a later
            // assembly still finds it.
            foreach( PluginDiscoveredInfo p in _plugins.Values ) p.LinkServices( _services );
            EventHandler h = DiscoverDone;
            if( h != null ) h( this, EventArgs.Empty );
        }
    }
}
