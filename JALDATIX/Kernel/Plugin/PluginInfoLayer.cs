/*
 * Maintains the computed plugin catalogue. From the discoverer's assemblies it keeps the newest
 * version of each plugin id and maps each service type to its implementations. It then works out
 * which plugins can run, which implementation serves each service, which runnable editors exist
 * per configuration type, and which plugins depend on each one running. Discovery runs
 * RecomputeFromAssemblies, which rebuilds everything. A status change that flips a plugin between
 * runnable and not reruns only RecomputeRunnables. Each recompute ends by asking the manager to
 * rebuild its live plugins, and loops while the manager reports an instance it could not create.
 * The read-only adapters are built once over the same collections that recompute clears and
 * refills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CK.Core;
using PRIVOLIA.Kernel.SharedDictionary;
using JALDATIX.Kernel.Config;

namespace JALDATIX.Kernel.Plugin
{
    internal class PluginInfoLayer : IPluginInfoLayer, ISharedDictionaryReaderContext, ISimpleTypeFinder
    {
        PRIVOLIAPluginManager _manager;

        PluginDiscoverer _discoverer;
        ConfigManager _config;

        /// <summary>
        /// Versions displaced by another plugin with the same id, as decided in
        /// RecomputeFromAssemblies.
        /// </summary>
        List<PluginDiscoveredInfo> _oldVersions;
        Dictionary<Guid, PluginDiscoveredInfo> _existing;
        /// <summary>
        /// Each service type maps to all of its existing implementations, in the order _existing
        /// enumerates them.
        /// </summary>
        Dictionary<Type,PluginDiscoveredInfo[]> _existingServices; 
        IReadOnlyCollection<IPluginInfoExtended> _oldVersionsEx;
        IReadOnlyCollection<IPluginInfoExtended> _existingEx;

        List<PluginDiscoveredInfo> _notRunnable;
        Dictionary<Guid, PluginDiscoveredInfo> _runnable;
        /// <summary>
        /// This is the same mapping restricted to services not disabled in configuration, with
        /// plugins that are not runnable removed from each array.
        /// </summary>
        Dictionary<Type, PluginDiscoveredInfo[]> _runnableServices;
        Dictionary<String, PluginDiscoveredInfo> _serviceNameMap;
        /// <summary>
        /// These hold the single chosen implementation per service, keyed by type and by
        /// assembly-qualified name; both are built only from _runnableServices.
        /// </summary>
        Dictionary<Type, PluginDiscoveredInfo> _serviceMap;
        /// <summary>
        /// Indexed by the bit position of a ConfigTypeDescriptor flag; each slot lists the runnable
        /// editors offering that flag.
        /// </summary>
        IReadOnlyList<IPluginInfoExtended>[] _editorMap;
        IReadOnlyCollection<IPluginInfoExtended> _notRunnableEx;
        IReadOnlyCollection<IPluginInfoExtended> _runnableEx;

        public PluginInfoLayer( PRIVOLIAPluginManager m )
        {
            _manager = m;
            _config = new ConfigManager( this );
            _discoverer = new PluginDiscoverer( this );

            _oldVersions = new List<PluginDiscoveredInfo>();
            _oldVersionsEx = new ReadOnlyCollectionAdapter<IPluginInfoExtended, PluginDiscoveredInfo>( _oldVersions );

            _existing = new Dictionary<Guid, PluginDiscoveredInfo>();
            _existingEx = new ReadOnlyCollectionAdapter<IPluginInfoExtended, PluginDiscoveredInfo>( _existing.Values );
            _existingServices = new Dictionary<System.Type, PluginDiscoveredInfo[]>();
            
            _notRunnable = new List<PluginDiscoveredInfo>();
            _notRunnableEx = new ReadOnlyCollectionAdapter<IPluginInfoExtended, PluginDiscoveredInfo>( _notRunnable );

            _runnable = new Dictionary<Guid, PluginDiscoveredInfo>();
            _runnableEx = new ReadOnlyCollectionAdapter<IPluginInfoExtended, PluginDiscoveredInfo>( _runnable.Values );
            _runnableServices = new Dictionary<Type, PluginDiscoveredInfo[]>();
            _serviceNameMap = new Dictionary<string, PluginDiscoveredInfo>();
            _serviceMap = new Dictionary<Type, PluginDiscoveredInfo>();
            // Eleven slots cover bits 0 to 10. The slots stay null until the first
            // RecomputeRunnables fills them.
            _editorMap = new IReadOnlyList<IPluginInfoExtended>[11];
        }

        internal PRIVOLIAPluginManager Manager
        {
            get { return _manager; }
        }

        internal ConfigManager ConfigManager
        {
            get { return _config; }
        }

        internal PluginDiscoverer Discoverer
        {
            get { return _discoverer; }
        }

        public IReadOnlyCollection<IPluginInfoExtended> OldVersions
        {
            get { return _oldVersionsEx; }
        }

        public IReadOnlyCollection<IPluginInfoExtended> NotRunnable
        {
            get { return _notRunnableEx; }
        }

        public IReadOnlyCollection<IPluginInfoExtended> Existing
        {
            get { return _existingEx; }
        }

        public IReadOnlyCollection<IPluginInfoExtended> Runnable
        {
            get { return _runnableEx; }
        }

        public IReadOnlyCollection<IPluginInfoExtended> RunnableEditorsFor( ConfigTypeDescriptor ct )
        {
            // For a single flag 1<<k this picks slot k, the same slot RecomputeRunnables fills for
            // that bit.
            int idx = Extension.Log2( (uint)ct );
            return _editorMap[idx];
        }

        public PluginDiscoveredInfo FindExisting( Guid g )
        {
            PluginDiscoveredInfo p;
            return _existing.TryGetValue( g, out p ) ? p : null;
        }

        public PluginDiscoveredInfo FindRunnable( Guid g )
        {
            PluginDiscoveredInfo p;
            return _runnable.TryGetValue( g, out p ) ? p : null;
        }

        /// <summary>
        /// Returns true if plugin is not defined in PluginInfoLayer, or if its
        /// status is Destroyed or has the RuntimeError flag.
        /// </summary>
        /// <param name="pluginID">ID of the plugin to check</param>
        /// <returns></returns>
        public bool IsPluginDisabled( Guid pluginID )
        {
            PluginDiscoveredInfo p;
            if( _existing.TryGetValue( pluginID, out p ) )
            {
                ConfigPluginStatus status = GetPluginStatus( p.Info );

                return status == ConfigPluginStatus.Destroyed || (status & ConfigPluginStatus.RuntimeError) != 0;
            }
            // An id that is not among the existing plugins counts as disabled.
            return true;
        }

        internal ConfigPluginStatus GetPluginStatus( IPluginInfo p )
        {
            // The configured status is used, with the plugin's declared default as the fallback.
            return _config.GetPluginStatus( p.PluginId, p.DefaultPluginStatus );
        }

        internal void ChangePluginStatus( Guid pluginID, ConfigPluginStatus current, ConfigPluginStatus newValue )
        {
            _config.SetPluginStatus( pluginID, newValue );
            // Runnability from the last recompute is compared with what the new value allows. Only
            // exactly NotRunning or Running counts as runnable, so Running|RuntimeError does not.
            // Running to NotRunning leaves both sides true and skips the recompute.
            bool bOldRun = this.IsRunnablePlugin( pluginID );
            bool bRun = newValue == ConfigPluginStatus.NotRunning || newValue == ConfigPluginStatus.Running;
            if( bOldRun != bRun )
            {
                RecomputeRunnables( );
            }
        }

        public bool IsRunnablePlugin( Guid p )
        {
            return _runnable.ContainsKey( p );
        }

        bool ISharedDictionaryReaderContext.SkipPluginConfig( Guid p )
        {
            // Shared-dictionary configuration is skipped for any plugin outside the current
            // runnable set.
            return !_runnable.ContainsKey( p );
        }

        XmlReadElementObjectInfo ISharedDictionaryReaderContext.FilterInfo( object o, Guid pluginID, XmlReadElementObjectInfo info )
        {
            return info;
        }

        /// <summary>
        /// Returns the PluginDiscoveredInfo for a service type.
        /// </summary>
        /// <param name="t">Type of the service</param>
        /// <returns>
        /// Returns null if the service is not running
        /// </returns>
        internal PluginDiscoveredInfo GetServiceImplementation( Type t )
        {
            PluginDiscoveredInfo p;
            // The result is null when the service has no runnable implementation, because the map
            // is built only from _runnableServices.
            return _serviceMap.TryGetValue(t, out p ) ? p : null;
        }

        /// <summary>
        /// Maps string service names to types
        /// </summary>
        internal PluginDiscoveredInfo GetServiceImplementation( String serviceAssemblyQualifiedName )
        {
            PluginDiscoveredInfo p;
            return _serviceNameMap.TryGetValue( serviceAssemblyQualifiedName, out p ) ? p : null;
        }

        #region recompute

        internal void PluginDiscovererChanged( IEnumerable<IAssemblyInfo> newAssemblies )
        {
            RecomputeFromAssemblies();
        }

        void RecomputeFromAssemblies()
        {
            _oldVersions.Clear();
            _existing.Clear();
            _existingServices.Clear();

            foreach( PRIVOLIAPluginAssemblyInfo a in _discoverer.PluginAssemblies )
            {
                foreach( PluginDiscoveredInfo p in a.Plugins )
                {
                    PluginDiscoveredInfo oldPlugin;
                    if (!_existing.TryGetValue( p.Info.PluginId, out oldPlugin ) )
                    {
                        _existing.Add( p.Info.PluginId, p );
                    }
                    else
                    {
                        // A duplicate id keeps the higher version, and on equal versions the one
                        // met later wins. For example, v1 then v2 leaves v2 existing and v1 old.
                        if( oldPlugin.Info.Version > p.Info.Version )
                        {
                            _oldVersions.Add( p );
                        }
                        else
                        {
                            _oldVersions.Add( oldPlugin );
                            _existing[p.Info.PluginId] = p;
                        }
                    }
                }
            }

            PluginDiscoveredInfo[] implementationArray;

            // Construct map of services to all implementations of that service
            foreach( var myPair in _existing )
            {
                foreach( IServiceInfo myServiceInfo in myPair.Value.Services )
                {
                    if( _existingServices.TryGetValue( myServiceInfo.Service, out implementationArray ) )
                    {
                        // The array grows by one per implementation found.
                        Array.Resize( ref implementationArray, implementationArray.Length + 1 );
                        implementationArray[ implementationArray.Length - 1 ] = myPair.Value;
                        _existingServices[ myServiceInfo.Service ] = implementationArray;
                    }
                    else _existingServices.Add( myServiceInfo.Service, new[] { myPair.Value } );
                }
            }

            RecomputeRunnables();
        }

        void RecomputeRunnables()
        {
            // Statuses and disabled services below are read from this configuration, so it is
            // loaded first.
            _config.EnsureUserSystemLoaded();
            _notRunnable.Clear();
            _runnable.Clear();
            _runnableServices.Clear();
            // A service disabled in configuration is dropped together with all its
            // implementations.
            foreach( var pair in _existingServices )
            {
                if( !_manager.ConfigManager.IsServiceDisabled( pair.Key.AssemblyQualifiedName ) )
                {
                    _runnableServices.Add( pair.Key, pair.Value );
                }
            }
            foreach( var kv in _existing )
            {
                PluginDiscoveredInfo p = kv.Value;
                // Each plugin is reset, then resolved; a plugin whose references fail to resolve
                // starts out not runnable.
                p.BeforeRecomputeRunnables();
                if( p.ResolveReferences( ) )
                    _runnable.Add( kv.Key, p );
                else
                    HandleNotRunnablePlugin( p );
            }

            ConfigPluginStatus s;
            bool recheck = true;
            // The outer loop repeats only when the manager could not create a live plugin.
            while( recheck )
            {
                recheck = false;
                // Entries added to _notRunnable from this index on are removed from _runnable
                // after the scan, since the dictionary cannot change while it is being enumerated.
                int notRunnableCountBefore = _notRunnable.Count;
                bool removeNotRunnable;
                // This repeats until a pass removes nothing, because dropping a plugin also drops
                // its services and can break other plugins' requirements. For example, suppose A
                // requires service S, which only B implements, and B is Destroyed. Removing B
                // removes S, and A is removed in the same pass or the next one.
                do
                {
                    removeNotRunnable = false;
                    foreach( PluginDiscoveredInfo runnable in _runnable.Values )
                    {
                        s = GetPluginStatus( runnable.Info );
                        if( s == ConfigPluginStatus.Destroyed || ( s & ConfigPluginStatus.RuntimeError ) != 0 )
                        {
                            HandleNotRunnablePlugin( runnable );
                            removeNotRunnable = true;
                        }
                        else
                        {
                            foreach( IServiceReferenceInfo serviceRef in runnable.ServiceReferences )
                            {
                                // Only references flagged Runtime can disqualify a plugin; other
                                // references are ignored here.
                                if( (serviceRef.Requirements & PluginRequirements.Runtime) != 0 )
                                {
                                    if( !_runnableServices.ContainsKey( serviceRef.ResolvedType ) )
                                    {
                                        HandleNotRunnablePlugin( runnable );
                                        removeNotRunnable = true;
                                    }
                                }
                            }
                            if( runnable.EditorInfo != null )
                            {
                                // An editor can run only while the plugin it edits is runnable.
                                if( !_runnable.ContainsKey( runnable.EditorInfo.EditorOf ) )
                                {
                                    HandleNotRunnablePlugin( runnable );
                                    removeNotRunnable = true;
                                }
                            }
                        }
                    }
                    while( notRunnableCountBefore < _notRunnable.Count )
                    {
                        _runnable.Remove( _notRunnable[ notRunnableCountBefore++ ].Info.PluginId );
                    }
                }
                while( removeNotRunnable );
                _serviceMap.Clear();
                _serviceNameMap.Clear();
                foreach( var pair in _runnableServices )
                {
                    PluginDiscoveredInfo p = _manager.ConfigManager.BestServiceProvider( pair.Key, pair.Value );
                    // When configuration names no provider, the first implementation in array
                    // order is used.
                    if( p == null ) p = pair.Value[ 0 ];
                    _serviceMap[ pair.Key ] = p;
                    _serviceNameMap[ pair.Key.AssemblyQualifiedName ] = p;
                }

                foreach( var runnable in _runnable.Values )
                {
                    // This runs once the set of runnable plugins and the service map are settled
                    // for this pass.
                    runnable.ComputeRunningRequired( this );
                    runnable.ComputeRunningOptional( this );
                }

                // The editor lists are collected in local lists first, then swapped in as
                // read-only lists.
                var editorMap = new List<IPluginInfoExtended>[ _editorMap.Length ];
                for( int i = 0; i < _editorMap.Length; i++ )
                {
                    _editorMap[ i ] = null;
                }
                foreach( var runnable in _runnable.Values )
                {
                    if( runnable.EditorInfo != null )
                    {
                        // The mask starts at 2048 and is halved before each test, so bits 1024
                        // down to 1 are checked into slots 10 down to 0. For example,
                        // AvailableTypes 4|1 fills slots 2 and 0.
                        int idx = 10;
                        int mask = 2048;
                        while( mask > 1 )
                        {
                            mask >>= 1;
                            if( ( runnable.EditorInfo.AvailableTypes & (ConfigTypeDescriptor)mask ) != 0 )
                            {
                                if( editorMap[ idx ] == null )
                                {
                                    editorMap[ idx ] = new List<IPluginInfoExtended>( );
                                }
                                editorMap[ idx ].Add( runnable );
                            }
                            idx--;
                        }
                    }
                }
                for( int i = 0; i < _editorMap.Length; i++ )
                {
                    var editors = editorMap[ i ];
                    // A slot with no editor gets the shared empty list, so no slot is null after a
                    // recompute.
                    if( editors == null ) _editorMap[ i ] = ReadOnlyListEmpty<IPluginInfoExtended>.Empty;
                    else _editorMap[ i ] = new ReadOnlyListOnIList<IPluginInfoExtended>( editors.ToArray( ) );
                }

                // This builds the inverse of RunningRequired: for each runnable plugin, the
                // runnable plugins that require it to be running. For example, if A's
                // RunningRequired contains B, then B's list gets A.
                var stopRequired = new Dictionary<IPluginInfoExtended, List<IPluginInfoExtended>>();
                foreach( var runnable in _runnable.Values )
                {
                    stopRequired.Add( runnable, new List<IPluginInfoExtended>() );
                }
                foreach( var runnable in _runnable.Values )
                {
                    foreach( var req in runnable.RunningRequired )    // inverse order
                    {
                        List<IPluginInfoExtended> l = stopRequired[ req ];
                        // The membership test keeps a plugin from being listed twice for the same
                        // requirement.
                        if( l.IndexOf( runnable ) < 0 ) l.Add( runnable );
                    }
                }
                foreach( var p in stopRequired )
                {
                    ( (PluginDiscoveredInfo)p.Key ).SetStopRequired( p.Value );
                }

                // False means a live instance could not be created and its status now carries
                // RuntimeError. Every runnable plugin is reset and the loop runs again from the
                // current runnable set, so that plugin drops out on the status check.
                if( !_manager.PluginInfoLayerChanged() )
                {
                    foreach( var runnable in _runnable.Values )
                    {
                        runnable.BeforeRecomputeRunnables( );
                    }
                    recheck = true;
                }
            }
        }

        void HandleNotRunnablePlugin( PluginDiscoveredInfo p )
        {
            // This is idempotent; a plugin already listed is not processed again.
            if( _notRunnable.Contains( p ) ) return;
            _notRunnable.Add( p );
            foreach( IServiceInfo serviceRef in p.Services )
            {
                PluginDiscoveredInfo[] impls;
                if( !_runnableServices.TryGetValue( serviceRef.Service, out impls ) ) continue;
                int i = Array.IndexOf( impls, p );
                if( i < 0 ) continue;
                // Removing the last implementation removes the service itself, which makes plugins
                // requiring it fail on the next pass. Otherwise the array is copied without the
                // plugin; for example, [X, P, Y] with P at index 1 becomes [X, Y].
                if( impls.Length == 1 ) _runnableServices.Remove( serviceRef.Service );
                else
                {
                    var newImpls = new PluginDiscoveredInfo[ impls.Length - 1 ];
                    Array.Copy( impls, 0, newImpls, 0, i );
                    Array.Copy( impls, i + 1, newImpls, i, newImpls.Length - i );
                    _runnableServices[ serviceRef.Service ] = newImpls;
                }
            }
        }
     
        #endregion

        #region ResolveType

        public Type ResolveType( string assemblyQualifiedTypeName, bool throwOnError )
        {
            // The standard lookup is tried first without throwing. The name is then split at its
            // first comma, skipping two characters, so "N.T, Asm" becomes "N.T" and "Asm" for the
            // discoverer.
            Type result = Type.GetType( assemblyQualifiedTypeName, false );
            if( result == null )
            {
                int postNameSeparatorIndex = assemblyQualifiedTypeName.IndexOf( ',' );
                if( postNameSeparatorIndex > 0 )
                {
                    try
                    {
                        String typeNameOnly = assemblyQualifiedTypeName.Substring( 0, postNameSeparatorIndex );
                        String assemblyName = assemblyQualifiedTypeName.Substring( postNameSeparatorIndex + 2 );
                        result = _discoverer.ResolveType( typeNameOnly, assemblyName, throwOnError );
                    }
                    catch( Exception )
                    {
                        // An exception is rethrown only when throwOnError is set; otherwise the
                        // method returns null.
                        if( throwOnError ) throw;
                    }
                }
                else if( throwOnError ) throw new ApplicationException( String.Format( "Unable to load type named '{0}'.", assemblyQualifiedTypeName ) );
            }
            return result;
        }
        #endregion
    }
}
