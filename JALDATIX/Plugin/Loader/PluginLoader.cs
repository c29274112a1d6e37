/*
 * Builds loader views over the assemblies, services, plugins and editors that the discoverer
 * reports, and sorts them into runnable and not-runnable lists. When the discoverer raises
 * DiscoverDone, RecomputeFromAssemblies clears the maps and re-registers everything through the
 * Register methods. Those methods share the maps, so each discovered info gets exactly one loader
 * object. RecomputeRunnables then resolves references and demotes plugins, editors and services
 * until nothing changes, picks service implementations and computes running and stop requirements.
 * The public properties return read-only adapters, built once in the constructor, over lists that
 * are cleared and refilled but never replaced. Configuration writers are counted by
 * AcquireConfigWriter and Dispose, and releasing the last one triggers a recompute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CK.Core;
using JALDATIX.Plugin.Discoverer;
using System.ComponentModel;

namespace JALDATIX.Plugin.Loader
{
    /// <summary>
    /// Loads <see cref="IPluginInfo"/> plugins or services and publishes the
    /// <see cref="IPluginLoaderInfo"/> instance that are the Loader view of the Info object.
    /// </summary>
    public class PluginLoader : IPluginLoader, IPluginLoaderConfigurationWriter, IDisposable
    {
        /// <summary>
        /// Created by the constructor; its DiscoverDone event drives every rebuild of the loader
        /// graph.
        /// </summary>
        IPluginDiscoverer _discoverer;

        /// <summary>
        /// Source of plugin statuses, disabled services and the best provider for each service; all
        /// runnable decisions read it.
        /// </summary>
        IPluginLoaderConfiguration _config;

        /// <summary>
        /// Backing lists for the public read-only views, filled by RecomputeRunnables;
        /// HandleNotRunnablePlugin moves a plugin from the runnable list to the not-runnable one.
        /// </summary>
        List<PluginLoaderInfo> _notRunnablePluginsCollection;
        List<PluginLoaderInfo> _runnablePluginsCollection;
        List<PluginEditorLoaderInfo> _notRunnableEditorsCollection;
        List<PluginEditorLoaderInfo> _runnableEditorsCollection;
        List<ServiceLoaderInfo> _runnableServicesCollection;
        List<ServiceLoaderInfo> _notRunnableServicesCollection;

        /// <summary>
        /// Every registered plugin and editor; filled during registration and cleared and refilled
        /// from the maps at each recompute.
        /// </summary>
        List<PluginLoaderInfo> _existingsCollection;
        /// <summary>
        /// Runnable plugins and editors together; it is the input for the running-required and
        /// stop-required computations.
        /// </summary>
        List<PluginLoaderInfo> _allRunnableCollection;

        /// <summary>
        /// Views handed to callers; each wraps the list field of the matching name.
        /// </summary>
        IReadOnlyCollection<IPluginLoaderInfo> _notRunnablePlugins;
        IReadOnlyCollection<IPluginLoaderInfo> _runnablePlugins;
        IReadOnlyCollection<IPluginEditorLoaderInfo> _notRunnableEditors;
        IReadOnlyCollection<IPluginEditorLoaderInfo> _runnableEditors;
        IReadOnlyCollection<IServiceLoaderInfo> _notRunnableServices;
        IReadOnlyCollection<IServiceLoaderInfo> _runnableServices;

        IReadOnlyList<IPluginLoaderInfo> _existings;
        IReadOnlyList<IPluginLoaderInfo> _allRunnable;

        /// <summary>
        /// Maps an editable object type descriptor to its runnable editors; rebuilt at the end of
        /// each recompute and read by RunnableEditorsFor.
        /// </summary>
        Dictionary<string, IList<IPluginEditorLoaderInfo>> _editorsByTypeDescriptor;

        /// <summary>
        /// Keyed by discovered info so that registering the same info twice returns the same loader
        /// object; these maps are cleared at the start of each RecomputeFromAssemblies.
        /// </summary>
        internal Dictionary<IPluginInfo, PluginLoaderInfo> _plugins;
        internal Dictionary<IPluginEditorInfo, PluginEditorLoaderInfo> _pluginEditors;
        internal Dictionary<IServiceInfo, ServiceLoaderInfo> _services;
        internal Dictionary<IServiceReferenceInfo, ServiceReferenceLoaderInfo> _servicesReferences;
        internal Dictionary<IAssemblyInfo, AssemblyLoaderInfo> _assemblies;

        /// <summary>
        /// Raised before any list is touched; a handler that sets Cancel leaves every list as it
        /// was and suppresses LoaderDone.
        /// </summary>
        public event EventHandler<CancelEventArgs> RecomputingRunnables;
        /// <summary>
        /// Raised only when a recompute runs to its end.
        /// </summary>
        public event EventHandler LoaderDone;

        /// <summary>
        /// Nothing is registered here: every collection stays empty until the discoverer raises
        /// DiscoverDone.
        /// </summary>
        public PluginLoader( IPluginLoaderConfiguration config )
        {
            _config = config;
            _discoverer = new PluginDiscoverer();
            // Each completed discovery rebuilds the whole graph and then recomputes runnables.
            _discoverer.DiscoverDone += ( sender, e ) => RecomputeFromAssemblies();

            _editorsByTypeDescriptor = new Dictionary<string, IList<IPluginEditorLoaderInfo>>();

            _plugins = new Dictionary<IPluginInfo, PluginLoaderInfo>();
            _pluginEditors = new Dictionary<IPluginEditorInfo, PluginEditorLoaderInfo>();
            _services = new Dictionary<IServiceInfo, ServiceLoaderInfo>();
            _servicesReferences = new Dictionary<IServiceReferenceInfo, ServiceReferenceLoaderInfo>();
            _assemblies = new Dictionary<IAssemblyInfo, AssemblyLoaderInfo>();

            _existingsCollection = new List<PluginLoaderInfo>();
            // The adapter is created once, so a caller holding ExistingPlugins sees later refills
            // of the list.
            _existings = new ReadOnlyListAdapter<IPluginLoaderInfo, PluginLoaderInfo>( _existingsCollection );

            _allRunnableCollection = new List<PluginLoaderInfo>();
            _allRunnable = new ReadOnlyListAdapter<IPluginLoaderInfo, PluginLoaderInfo>( _allRunnableCollection );

            _notRunnablePluginsCollection = new List<PluginLoaderInfo>();
            _notRunnablePlugins = new ReadOnlyListAdapter<IPluginLoaderInfo, PluginLoaderInfo>( _notRunnablePluginsCollection );

            _runnablePluginsCollection = new List<PluginLoaderInfo>();
            _runnablePlugins = new ReadOnlyListAdapter<IPluginLoaderInfo, PluginLoaderInfo>( _runnablePluginsCollection );

            _notRunnableEditorsCollection = new List<PluginEditorLoaderInfo>();
            _notRunnableEditors = new ReadOnlyListAdapter<IPluginEditorLoaderInfo, PluginEditorLoaderInfo>( _notRunnableEditorsCollection );

            _runnableEditorsCollection = new List<PluginEditorLoaderInfo>();
            _runnableEditors = new ReadOnlyListAdapter<IPluginEditorLoaderInfo, PluginEditorLoaderInfo>( _runnableEditorsCollection );

            _runnableServicesCollection = new List<ServiceLoaderInfo>();
            _runnableServices = new ReadOnlyCollectionAdapter<IServiceLoaderInfo, ServiceLoaderInfo>( _runnableServicesCollection );

            _notRunnableServicesCollection = new List<ServiceLoaderInfo>();
            _notRunnableServices = new ReadOnlyCollectionAdapter<IServiceLoaderInfo, ServiceLoaderInfo>( _notRunnableServicesCollection );
        }

        public IReadOnlyCollection<IPluginLoaderInfo> ExistingPlugins
        {
            get { return _existings; }
        }

        public IReadOnlyCollection<IPluginLoaderInfo> AllRunnables
        {
            get { return _allRunnable; }
        }

        public IReadOnlyCollection<IPluginLoaderInfo> PluginsRunnable
        {
            get { return _runnablePlugins; }
        }

        /// <summary>
        /// Gets the not runnable plugin collection.
        /// </summary>
        public IReadOnlyCollection<IPluginLoaderInfo> PluginsNotRunnable
        {
            get { return _notRunnablePlugins; }
        }

        /// <summary>
        /// Gets the instance collection of runnables <see cref="IPluginEditorLoaderInfo"/>.
        /// </summary>
        public IReadOnlyCollection<IPluginEditorLoaderInfo> EditorsRunnable
        {
            get { return _runnableEditors; }
        }

        /// <summary>
        /// Gets the instance collection of not runnables <see cref="IPluginEditorLoaderInfo"/>.
        /// </summary>
        public IReadOnlyCollection<IPluginEditorLoaderInfo> EditorsNotRunnable
        {
            get { return _notRunnableEditors; }
        }

        /// <summary>
        /// Gets the collection of services available.
        /// </summary>
        public IReadOnlyCollection<IServiceLoaderInfo> ServicesAvailables
        {
            get { return _runnableServices; }
        }

        /// <summary>
        /// Gets the collection of services that are not available.
        /// </summary>
        public IReadOnlyCollection<IServiceLoaderInfo> ServicesUnavailable
        {
            get { return _notRunnableServices; }
        }

        /// <summary>
        /// Concatenates the editors stored under each descriptor, in the order the descriptors are
        /// given, and skips descriptors with no entry. An editor listed under two of the given
        /// descriptors appears twice. For example, ["A","B"] with A mapped to [e1] and B mapped to
        /// [e1,e2] yields [e1,e1,e2]. A new list is built on every call.
        /// </summary>
        public IReadOnlyList<IPluginEditorLoaderInfo> RunnableEditorsFor( string[] typeDescriptor )
        {
            IList<IPluginEditorLoaderInfo> ret = new List<IPluginEditorLoaderInfo>();
            foreach( string descriptor in typeDescriptor )
            {
                IList<IPluginEditorLoaderInfo> editors;
                if( _editorsByTypeDescriptor.TryGetValue( descriptor, out editors ) )
                {
                    foreach( IPluginEditorLoaderInfo editor in editors ) ret.Add( editor );
                }
            }
            return new ReadOnlyListOnIList<IPluginEditorLoaderInfo>( ret );
        }

        /// <summary>
        /// Exposes the discoverer so callers can start discovery, which in turn drives
        /// RecomputeFromAssemblies.
        /// </summary>
        public IPluginDiscoverer Discoverer { get { return _discoverer; } }

        /// <summary>
        /// Passes the plugin's id and its default status to the configuration.
        /// </summary>
        public ConfigPluginStatus GetPluginStatus( IPluginLoaderInfo loaderInfo )
        {
            return _config.GetPluginStatus( loaderInfo.Info.PluginId, loaderInfo.Info.DefaultPluginStatus );
        }


        /// <summary>
        /// Linear search over the available services only, so a service that exists but is not
        /// runnable yields null, just as an unknown name does. The result is the Implementation
        /// chosen by BestServiceProvider during the last recompute.
        /// </summary>
        public IPluginLoaderInfo GetServiceImplementation( string AQN )
        {
            foreach( IServiceLoaderInfo service in ServicesAvailables )
            {
                if( service.Info.AssemblyQualifiedName == AQN ) return service.Implementation;
            }
            return null;
        }

        /// <summary>
        /// Reads t.AssemblyQualifiedName, so a null t throws NullReferenceException.
        /// </summary>
        public IPluginLoaderInfo GetServiceImplementation( Type t )
        {
            return GetServiceImplementation( t.AssemblyQualifiedName );
        }

        /// <summary>
        /// Registration runs in this order: assemblies, then services with their implementing
        /// plugins, then the remaining plugins and editors with their service references. Only then
        /// does RecomputeRunnables sort them.
        /// </summary>
        void RecomputeFromAssemblies()
        {
            // Every map and the existing list are cleared so each discovery rebuilds the whole graph;
            // loader infos from a previous discovery are not reused.
            _servicesReferences.Clear();
            _services.Clear();
            _plugins.Clear();
            _assemblies.Clear();
            _pluginEditors.Clear();
            _existingsCollection.Clear();
            foreach( IAssemblyInfo assembly in _discoverer.PluginOrServiceAssemblies )
            {
                RegisterAssembly( assembly );
            }
            foreach( IServiceInfo service in _discoverer.Services )
            {
                RegisterService( service );
            }
            foreach( IPluginInfo plugin in _discoverer.Plugins )
            {
                // A plugin without editor info is registered as a plain plugin; an editor is
                // wrapped around the loader info of the plugin it edits.
                if( plugin.AsEditorInfo == null )
                {
                    RegisterPlugin( plugin );
                }
                else
                {
                    PluginEditorLoaderInfo ed;
                    // An editor is built once. If the plugin it edits cannot be found, the editor
                    // is not added to the editor map or the existing list.
                    if( !_pluginEditors.TryGetValue( plugin.AsEditorInfo, out ed ) )
                    {
                        IPluginInfo editedPlugin = _discoverer.FindPlugin( plugin.AsEditorInfo.EditorOf );
                        if( editedPlugin != null )
                        {
                            // RegisterPlugin for the edited plugin returns the existing loader
                            // info, or registers the plugin if it was not seen yet.
                            ed = new PluginEditorLoaderInfo( plugin.AsEditorInfo, RegisterPlugin( editedPlugin ), RegisterAssembly( plugin.AssemblyInfo ) );
                            _pluginEditors.Add( plugin.AsEditorInfo, ed );
                            _existingsCollection.Add( ed );
                            // The editor is put into _pluginEditors before its references are
                            // registered, so RegisterPlugin returns this editor for any reference
                            // that it owns.
                            foreach( IServiceReferenceInfo s in ed.ServiceReferences ) RegisterServiceRef( s );
                        }
                    }
                }
                // Runs for both plain plugins and editors; RegisterServiceRef ignores references
                // that are already in its map.
                foreach( IServiceReferenceInfo s in plugin.ServiceReferences ) RegisterServiceRef( s );
            }
            RecomputeRunnables();
        }


        void RecomputeRunnables()
        {
            // The event is read into a local before the null check so a concurrent unsubscribe
            // cannot make the call throw.
            CancelEventArgs cancel = new CancelEventArgs();
            var revt = RecomputingRunnables;
            if( revt != null ) revt( this, cancel );
            if( cancel.Cancel ) return;
            // Statuses and disabled services are read from the configuration below, so it is
            // loaded first.
            _config.EnsureUserSystemLoaded();

            _notRunnablePluginsCollection.Clear();
            _runnablePluginsCollection.Clear();
            _notRunnableEditorsCollection.Clear();
            _runnableEditorsCollection.Clear();
            _existingsCollection.Clear();
            _allRunnableCollection.Clear();
            // Each recompute starts again from every discovered implementation of each service, in
            // discovery order, since a plugin that was not runnable may be so again.
            foreach( KeyValuePair<IServiceInfo, ServiceLoaderInfo> kv in _services )
            {
                // Removing every implementation and then adding all of them back restores the full
                // discovered list after earlier demotions had removed entries.
                foreach( IPluginInfo p in kv.Key.Implementations ) kv.Value.RemoveImplementation( _plugins[p] );
                foreach( IPluginInfo p in kv.Key.Implementations ) kv.Value.AddImplementation( _plugins[p] );
            }
            foreach( KeyValuePair<IPluginInfo, PluginLoaderInfo> kv in _plugins )
            {
                // Called on each plugin before ResolveReferences.
                kv.Value.BeforeRecomputeRunnables();
                _existingsCollection.Add( kv.Value );
                // A plugin whose references do not resolve is demoted at once, which also removes
                // it from the implementations of its services.
                if( kv.Value.ResolveReferences() )
                {
                    _runnablePluginsCollection.Add( kv.Value );
                    _allRunnableCollection.Add( kv.Value );
                }
                else HandleNotRunnablePlugin( kv.Value );
            }

            foreach( KeyValuePair<IPluginEditorInfo, PluginEditorLoaderInfo> kv in _pluginEditors )
            {
                kv.Value.BeforeRecomputeRunnables();
                _existingsCollection.Add( kv.Value );
                if( kv.Value.ResolveReferences() )
                {
                    _runnableEditorsCollection.Add( kv.Value );
                    _allRunnableCollection.Add( kv.Value );
                }
                else _notRunnableEditorsCollection.Add( kv.Value );
            }

            // A service starts as runnable only if the configuration does not disable it and its
            // type loads.
            _runnableServicesCollection.Clear();
            _notRunnableServicesCollection.Clear();
            foreach( KeyValuePair<IServiceInfo, ServiceLoaderInfo> kv in _services )
            {
                if( !_config.IsServiceDisabled( kv.Key.AssemblyQualifiedName ) && kv.Value.EnsureTypeLoaded() ) _runnableServicesCollection.Add( kv.Value );
                else _notRunnableServicesCollection.Add( kv.Value );
            }

            // Fixed-point loop. Each pass checks plugins, then editors, then services. Any
            // demotion sets recompute, because it can empty a service or remove an edited plugin,
            // which then demotes others. The loop ends because each Contains check lets an item be
            // demoted only once and nothing is promoted inside the loop. For example, if A alone
            // implements S, B requires S as MustExist and A is disabled, then demoting A empties
            // S, and B is demoted in the same pass if it comes after A, otherwise on the next
            // pass.
            bool recompute = true;
            while( recompute )
            {
                recompute = false;
                foreach( PluginLoaderInfo p in _plugins.Values )
                {
                    ConfigPluginStatus status = _config.GetPluginStatus( p.Info.PluginId, p.Info.DefaultPluginStatus );
                    // A plugin is demoted when the user disabled it, it could not be created, its info
                    // has an error, or its type cannot be loaded. The Contains check keeps a plugin
                    // that is already not runnable from being handled twice.
                    if( ( status == ConfigPluginStatus.Disabled || ( status & ConfigPluginStatus.RuntimeError ) != 0 || p.Info.HasError || !p.EnsureTypeLoaded() ) && !_notRunnablePluginsCollection.Contains( p ) )
                    {
                        HandleNotRunnablePlugin( p );
                        recompute = true;
                    }
                    else
                    {
                        // Only references flagged MustExist make a plugin depend on a runnable
                        // service; other references are ignored here.
                        foreach( ServiceReferenceLoaderInfo serviceRef in p.ServiceReferences )
                        {
                            if( ( serviceRef.Info.Requirements & PluginRequirements.MustExist ) != 0 )
                            {
                                // The Contains check on the plugin stops a second MustExist
                                // reference from demoting it twice within the same pass.
                                if( !_runnableServicesCollection.Contains( serviceRef.Reference ) && !_notRunnablePluginsCollection.Contains( p ) )
                                {
                                    HandleNotRunnablePlugin( p );
                                    recompute = true;
                                }
                            }
                        }
                    }
                }
                foreach( PluginEditorLoaderInfo e in _pluginEditors.Values )
                {
                    ConfigPluginStatus status = _config.GetPluginStatus( e.Info.PluginId, e.Info.DefaultPluginStatus );
                    // An editor is runnable only while it is neither disabled nor failed, the plugin
                    // it edits is still runnable, its own type loads and each service it references
                    // as MustExist is runnable, so demoting a plugin or a service cascades to its
                    // editors on the next pass.
                    if( ( status == ConfigPluginStatus.Disabled || ( status & ConfigPluginStatus.RuntimeError ) != 0
                        || !_runnablePluginsCollection.Contains( e.EditorOf ) || !e.EnsureTypeLoaded()
                        || e.ServiceReferences.Any( r => ( r.Info.Requirements & PluginRequirements.MustExist ) != 0 && !_runnableServicesCollection.Contains( r.Reference ) ) )
                        && !_notRunnableEditorsCollection.Contains( e ) )
                    {
                        // Editors are demoted here directly rather than through
                        // HandleNotRunnablePlugin, so the implementations of their services are
                        // not updated.
                        _notRunnableEditorsCollection.Add( e );
                        _runnableEditorsCollection.Remove( e );
                        _allRunnableCollection.Remove( e );
                        e.IsRunnable = false;
                        recompute = true;
                    }
                }
                foreach( ServiceLoaderInfo s in _services.Values )
                {
                    // Also catches services that had no implementation from the start, even if
                    // their type loaded.
                    if( s.Implementations.Count <= 0 && !_notRunnableServicesCollection.Contains( s ) )
                    {
                        _notRunnableServicesCollection.Add( s );
                        _runnableServicesCollection.Remove( s );
                        recompute = true;
                    }
                }
            }
            foreach( ServiceLoaderInfo s in _runnableServicesCollection )
            {
                // A provider is chosen only once the runnable service set is final.
                s.Implementation = _config.BestServiceProvider( s );
            }
            // Running requirements are computed only for the final runnable plugins and editors, and
            // stop requirements depend on them, so this must precede the stop-required computation
            // below.
            foreach( PluginLoaderInfo p in _allRunnableCollection )
            {
                p.ComputeRunningRequired( this );
                p.ComputeRunningOptional( this );
            }
            // The per-type lists are rebuilt from the runnable editors.
            _editorsByTypeDescriptor.Clear();
            foreach( PluginEditorLoaderInfo e in _runnableEditorsCollection )
            {
                foreach( string s in e.Info.EditableObjectTypes )
                {
                    IList<IPluginEditorLoaderInfo> editors;
                    if( !_editorsByTypeDescriptor.TryGetValue( s, out editors ) )
                    {
                        editors = new List<IPluginEditorLoaderInfo>();
                        _editorsByTypeDescriptor.Add( s, editors );
                    }
                    editors.Add( e );
                }
            }
            // Compute the Stop required ordered list.
            Dictionary<IPluginLoaderInfo, List<IPluginLoaderInfo>> stopRequire = new Dictionary<IPluginLoaderInfo, List<IPluginLoaderInfo>>();
            // Every runnable plugin and editor gets an entry up front so each one receives a list
            // from SetStopRequired, an empty one when nothing requires it.
            foreach( PluginLoaderInfo p in _allRunnableCollection ) stopRequire.Add( p, new List<IPluginLoaderInfo>() );
            // Inverts the running-required relation: each runnable plugin is added to the stop
            // list of every item it requires running, and IndexOf keeps each entry unique. For
            // example, if A and B both require C, C's list becomes [A,B]. This relies on every
            // required item being runnable, because stopRequire has keys only for those, and a
            // missing key throws KeyNotFoundException.
            foreach( PluginLoaderInfo p in _allRunnableCollection )
            {
                foreach( IPluginLoaderInfo r in p.RunningRequired )
                {
                    List<IPluginLoaderInfo> runReq = stopRequire[r];
                    if( runReq.IndexOf( p ) < 0 ) runReq.Add( p );
                }
            }
            // Every key came from _allRunnableCollection, so the cast to PluginLoaderInfo holds.
            foreach( KeyValuePair<IPluginLoaderInfo, List<IPluginLoaderInfo>> kv in stopRequire )
            {
                ( (PluginLoaderInfo)kv.Key ).SetStopRequired( kv.Value );
            }
            // Copied to a local so the null check and the call see the same delegate.
            var evt = LoaderDone;
            if( evt != null ) evt( this, new EventArgs() );
        }

        /// <summary>
        /// Each assembly gets one loader info, and EnsureAssemblyLoaded runs only when the assembly
        /// is first registered.
        /// </summary>
        AssemblyLoaderInfo RegisterAssembly( IAssemblyInfo assembly )
        {
            AssemblyLoaderInfo alt;
            if( !_assemblies.TryGetValue( assembly, out alt ) )
            {
                alt = new AssemblyLoaderInfo( assembly );
                alt.EnsureAssemblyLoaded();
                _assemblies.Add( assembly, alt );
            }
            return alt;
        }

        /// <summary>
        /// The service is added to the map before its implementations are registered. A plugin
        /// whose Services lead back to this service then gets this same object, and the mutual
        /// recursion between RegisterService and RegisterPlugin ends.
        /// </summary>
        ServiceLoaderInfo RegisterService( IServiceInfo service )
        {
            ServiceLoaderInfo s;
            if( !_services.TryGetValue( service, out s ) )
            {
                var a = RegisterAssembly( service.AssemblyInfo );
                s = new ServiceLoaderInfo( service, a );
                a.AddService( s );
                _services.Add( service, s );
                foreach( IPluginInfo p in service.Implementations )
                {
                    s.AddImplementation( RegisterPlugin( p ) );
                }
            }
            return s;
        }


        /// <summary>
        /// Registering the owner first ensures the loader info that AddServiceRef attaches to
        /// already exists. Each reference is created once.
        /// </summary>
        ServiceReferenceLoaderInfo RegisterServiceRef( IServiceReferenceInfo serviceRef )
        {
            ServiceReferenceLoaderInfo srli;
            if( !_servicesReferences.TryGetValue( serviceRef, out srli ) )
            {
                PluginLoaderInfo owner = RegisterPlugin( serviceRef.Owner );
                // A reference whose type could not be resolved has no service: its owner cannot run.
                srli = new ServiceReferenceLoaderInfo( serviceRef, serviceRef.Reference != null ? RegisterService( serviceRef.Reference ) : null, owner );
                _servicesReferences.Add( serviceRef, srli );
                owner.AddServiceRef( srli );
            }
            return srli;
        }

        /// <summary>
        /// Returns the existing editor for editor infos already registered, otherwise one
        /// PluginLoaderInfo per plugin info. A plugin is put into _plugins before its services are
        /// registered, so a service whose implementations include this plugin finds it and the
        /// recursion stops.
        /// </summary>
        PluginLoaderInfo RegisterPlugin( IPluginInfo plugin )
        {
            PluginLoaderInfo p;
            // An editor already registered is its editor info, with the references it owns.
            PluginEditorLoaderInfo ed;
            if( plugin.AsEditorInfo != null && _pluginEditors.TryGetValue( plugin.AsEditorInfo, out ed ) ) return ed;
            if( !_plugins.TryGetValue( plugin, out p ) )
            {
                AssemblyLoaderInfo a = RegisterAssembly( plugin.AssemblyInfo );
                p = new PluginLoaderInfo( plugin, null, a );
                a.AddPlugin( p );
                _plugins.Add( plugin, p );
                _existingsCollection.Add( p );
                foreach( IServiceInfo s in plugin.Services ) p.AddService( RegisterService( s ) );
            }
            return p;
        }

        /// <summary>
        /// Adds the plugin to the not-runnable list without checking membership, so callers make
        /// sure it is not already there. Inside the fixed-point loop the Contains checks do this;
        /// before the loop the list has just been cleared. Each service that is left with no
        /// implementation moves to the not-runnable services once.
        /// </summary>
        void HandleNotRunnablePlugin( PluginLoaderInfo p )
        {
            p.IsRunnable = false;
            _notRunnablePluginsCollection.Add( p );
            _runnablePluginsCollection.Remove( p );
            _allRunnableCollection.Remove( p );
            foreach( ServiceLoaderInfo s in p.Services )
            {
                s.RemoveImplementation( p );
                // A service leaves the runnable list, once, when no implementation remains after
                // this removal.
                if( s.Implementations.Count == 0 && !_notRunnableServicesCollection.Contains( s ) )
                {
                    _runnableServicesCollection.Remove( s );
                    _notRunnableServicesCollection.Add( s );
                }
            }
        }

        /// <summary>
        /// Counts open configuration writers; it rises with each AcquireConfigWriter and falls with
        /// each Dispose.
        /// </summary>
        int _acquireCount;

        /// <summary>
        /// Returns this loader as the writer, so each call is paired with a Dispose that releases
        /// it.
        /// </summary>
        public IPluginLoaderConfigurationWriter AcquireConfigWriter()
        {
            ++_acquireCount;
            return this;
        }

        /// <summary>
        /// Writes the new status and then looks the plugin up among all existing plugins and
        /// editors; when ids repeat, the last match wins. A recompute runs only when the plugin's
        /// current runnable state differs from what the new value implies. For example, disabling a
        /// runnable plugin gives true versus false and recomputes, while setting a runnable plugin
        /// to Manual gives true versus true and does nothing.
        /// </summary>
        public void ChangePluginStatus( Guid guid, ConfigPluginStatus current, ConfigPluginStatus value )
        {
            _config.SetPluginStatus( guid, value );

            IPluginLoaderInfo pInfo = null;
            // Every existing plugin and editor is searched, so re-enabling a plugin that is not
            // runnable recomputes too.
            foreach( var p in ExistingPlugins )
            {
                if( p.Info.PluginId == guid ) pInfo = p;
            }
            if( pInfo != null )
            {
                bool isRunnable = pInfo.IsRunnable;
                // Only Manual and AutomaticStart count as values that let the plugin run; every
                // other status counts as stopped.
                bool isRunnableWhenValueActive = ( value == ConfigPluginStatus.Manual || value == ConfigPluginStatus.AutomaticStart );
                if( isRunnable != isRunnableWhenValueActive )
                {
                    RecomputeRunnables();
                }
            }
        }

        /// <summary>
        /// Releases one writer. The recompute runs only when the count returns to zero, so changes
        /// made through nested writers are applied once.
        /// </summary>
        public void Dispose()
        {
            if( --_acquireCount == 0 ) RecomputeRunnables();
        }
    }
}
