/*
 * Keeps one stub per discovered plugin, plus the subset whose plugins the info layer currently
 * holds as runnable, and drives their start, stop and rebuild. The layer calls
 * PluginInfoLayerChanged after each recompute. That method tears down live plugins that stopped
 * being runnable and creates live instances for newly runnable ones. It returns false when an
 * instance cannot be created, so the layer recomputes with that plugin marked in error. A depth
 * counter around start and stop holds Started/Stoped events back until the outermost call leaves.
 * Service lookups resolve to a live plugin only when it is in the runnable set.
 */
using System;
using System.Collections.Generic;
using CK.Core;
using System.Windows.Forms;
using JALDATIX.Kernel;
using JALDATIX.Plugin;
using JALDATIX.Plugin.Loader;

namespace JALDATIX.Kernel.Plugin
{
    /// <summary>
    /// PRIVOLIAPluginManager.
    /// </summary>
    internal class PRIVOLIAPluginManager : IPluginManager
    {
        Context _ctx;
        PluginInfoLayer _pluginInfoLayer;
        PluginLoader _pluginLoader;

        /// <summary>
        /// plugin => livePlugin for all plugins, whether they are runnable or not
        /// </summary>
        Dictionary<Guid, PRIVOLIAPluginStub> _plugins;

        /// <summary>
        /// plugin => livePlugin for plugins whose required plugins are all present
        /// </summary>
        Dictionary<Guid, PRIVOLIAPluginStub> _runnablePlugins;
        
        PRIVOLIACategoryManager _categoryManager;
        /// <summary>
        /// Nesting depth of StartStopEnter calls; events are flushed when it drops back to zero.
        /// </summary>
        int _startStopCall;
        /// <summary>
        /// Set after the first AutoStart, so later calls without restart do nothing.
        /// </summary>
        bool _hasRunOnce;

        internal PRIVOLIAPluginManager( Context ctx )
        {
            _ctx = ctx;
            _pluginInfoLayer = new PluginInfoLayer( this );
            // The loader shares the layer's ConfigManager, so the layer must be built first.
            _pluginLoader = new PluginLoader( _pluginInfoLayer.ConfigManager );
            _plugins = new Dictionary<Guid, PRIVOLIAPluginStub>( );
            _runnablePlugins = new Dictionary<Guid, PRIVOLIAPluginStub>( );
            _categoryManager = new PRIVOLIACategoryManager( this );
        }

        public PRIVOLIAPluginStub this[ Guid pluginID ]
        {
            // Throws KeyNotFoundException for an unknown id, unlike FindLivePlugin, which returns
            // null.
            get { return _plugins[ pluginID ]; }
        }

        internal Context Context
        {
            get { return _ctx; }
        }

        IPluginInfoLayer IPluginManager.InfoLayer
        {
            get { return _pluginInfoLayer; }
        }

        IPluginDiscoverer IPluginManager.Discoverer
        {
            get { return _pluginInfoLayer.Discoverer; }
        }

        ICategoryManager IPluginManager.CategoryManager
        {
            get { return _categoryManager; }
        }

        void IPluginManager.AutoStart( bool restart )
        {
            if( !_hasRunOnce || restart )
            {
                // Passing true makes AutoStart throw if it is called while another start or stop
                // is in progress.
                StartStopEnter( true );
                try
                {
                    foreach( var entry in _runnablePlugins.Values )
                    {
                        // Only stubs whose configured status is exactly Running are started;
                        // NotRunning ones stay idle.
                        if( entry.Status == ConfigPluginStatus.Running )
                        {
                            entry.LiveInternal.DoStart();
                        }
                    }
                    _hasRunOnce = true;
                }
                finally
                {
                    // The finally block lowers the depth even if a DoStart throws; in that case
                    // _hasRunOnce stays false, so the next AutoStart tries again.
                    StartStopLeave( );
                }
            }
        }

        /// <summary>
        /// Returns all live plugins (even re non running plugins)
        /// </summary>
        public ICollection<PRIVOLIAPluginStub> Plugins
        {
            get { return _plugins.Values; }
        }

        public ICollection<PRIVOLIAPluginStub> RunnablePlugins
        {
            get { return _runnablePlugins.Values; }
        }

        public IReadOnlyList<PRIVOLIAPluginStub> GetEditorPlugins( ConfigTypeDescriptor t )
        {
            return GetEditorPlugins( t, Guid.Empty );
        }

        public IReadOnlyList<PRIVOLIAPluginStub> GetEditorPlugins( ConfigTypeDescriptor t, Guid pluginID )
        {
            var result = new List<PRIVOLIAPluginStub>( );            
            foreach( PRIVOLIAPluginStub p in _runnablePlugins.Values )
            {
                // Any shared flag is enough. For example, t with two flags matches an editor that
                // offers only one of them.
                if( p.Info.EditorInfo != null && ( p.Info.EditorInfo.AvailableTypes & t ) != ConfigTypeDescriptor.None )
                {
                    // Guid.Empty acts as a wildcard for the edited plugin.
                    if( pluginID == Guid.Empty || p.Info.EditorInfo.EditorOf == pluginID )
                    {
                        result.Add( p );
                    }
                }
            }
            // The result is a snapshot array, so later changes to the runnable set do not show
            // through it.
            return new ReadOnlyListOnIList<PRIVOLIAPluginStub>( result.ToArray( ) );
        }

        public void StopAllPlugins()
        {
            StartStopEnter( true );
            try
            {
                foreach( PRIVOLIAPluginStub p in _runnablePlugins.Values )
                {
                    // Every runnable stub is stopped regardless of its status. Stubs enter
                    // _runnablePlugins only with a live instance, so LiveInternal is set here.
                    p.LiveInternal.DoStop();
                }
            }
            finally
            {
                StartStopLeave( );
            }
        }

        internal bool PluginInfoLayerChanged()
        {
            // Stubs are only added, never replaced, so a plugin that stays discovered keeps its
            // stub and any live instance across recomputes.
            foreach( PluginDiscoveredInfo p in _pluginInfoLayer.Existing )
            {
                PRIVOLIAPluginStub live;
                if( !_plugins.TryGetValue( p.Info.PluginId, out live ) )
                {
                    _plugins.Add( p.Info.PluginId, new PRIVOLIAPluginStub( this, p ) );
                }
            }

            ConfigPluginStatus status;

            // Live plugins exist from the first discovery on, started or not, so the previous
            // runnable set is torn down before it is rebuilt.
            if( _runnablePlugins.Count > 0 )
            {

                List<PRIVOLIAPluginStub> notRunnableMustDie = null;
                // Started and Stopped events are held back while the plugins that go away stop,
                // and raised once they all have, before they are disconnected.
                StartStopEnter( false );
                // The first pass stops each live plugin that left the runnable set. Plugins that
                // no longer exist at all are collected so their stubs can be dropped afterwards.
                // Passing false lets this nest inside an ongoing start or stop instead of
                // throwing.
                foreach( PRIVOLIAPluginStub live in _runnablePlugins.Values )
                {
                    if( _pluginInfoLayer.FindRunnable( live.PluginInfo.PluginId ) == null )
                    {
                        if( live.LiveInternal != null ) live.LiveInternal.DoStop();
                        if( _pluginInfoLayer.FindExisting( live.PluginInfo.PluginId ) == null )
                        {
                            if( notRunnableMustDie == null ) notRunnableMustDie = new List<PRIVOLIAPluginStub>( );
                            notRunnableMustDie.Add( live );
                        }

                    }
                }
                StartStopLeave();
                // The second pass runs after the held-back events are raised. It cuts users and
                // services, then drops the instance; setting LiveInternal to null also detaches
                // its config accessor.
                foreach( PRIVOLIAPluginStub live in _runnablePlugins.Values )
                {
                    if( _pluginInfoLayer.FindRunnable( live.PluginInfo.PluginId ) == null )
                    {
                        if( live.LiveInternal != null )
                        {
                            live.LiveInternal.DisconectUsers( );
                            live.LiveInternal.DisconectFromServices( );
                            live.LiveInternal = null;
                        }
                    }
                }
                if( notRunnableMustDie != null )
                {
                    foreach( PRIVOLIAPluginStub p in notRunnableMustDie )
                    {
                        // Removal waits until here because a dictionary cannot change while it is
                        // being enumerated.
                        _plugins.Remove( p.Info.Info.PluginId );
                    }
                }
                // The runnable set is rebuilt below from every stub that ends up with a live
                // instance.
                _runnablePlugins.Clear( );
            }


            {
                bool removeLive = false;
                foreach( PRIVOLIAPluginStub live in _plugins.Values )
                {
                    if( _pluginInfoLayer.FindRunnable( live.PluginInfo.PluginId ) != null )
                    {
                        if( live.LiveInternal == null )
                        {
                            if( !live.EnsureLive( ) )
                            {
                                // The stored status keeps its existing bits and adds the error
                                // flag. For example, Running becomes Running|RuntimeError, which
                                // RecomputeRunnables then treats as not runnable.
                                status = _pluginInfoLayer.GetPluginStatus( live.PluginInfo );
                                // Stored as RuntimeError, through the loader that recomputes, so that
                                // the next recompute treats the plugin as not runnable.
                                _pluginLoader.ChangePluginStatus( live.PluginInfo.PluginId, status, status | ConfigPluginStatus.RuntimeError );
                                removeLive = true;
                            }
                        }
                    }
                }
                // The method returns before _runnablePlugins is refilled, so it stays empty until
                // the layer's next pass calls back and succeeds.
                if( removeLive )
                {
                    // if a plugin can't be created, force recompute
                    return false;
                }
                foreach( PRIVOLIAPluginStub live in _plugins.Values )
                {
                    // A live plugin made in a pass that was given up goes if its plugin is no longer runnable.
                    if( _pluginInfoLayer.FindRunnable( live.PluginInfo.PluginId ) == null ) live.LiveInternal = null;
                    if( live.LiveInternal != null ) 
                        _runnablePlugins.Add( live.Info.Info.PluginId, live );
                }
                // User and machine configuration is loaded before the context is notified and
                // before any plugin is initialized.
                _pluginInfoLayer.ConfigManager.EnsureUserAndMachineConfigurationLoaded( );
                _ctx.OnRunnablePluginsChanged( );
                foreach( PRIVOLIAPluginStub live in _runnablePlugins.Values )
                {
                    // Every live instance in the new set is initialized, including instances kept
                    // from before the change, so Initialize runs once per successful recompute
                    // that keeps them.
                    live.LiveInternal.Initialize();
                }
                return true;
            }
        }

        internal ConfigManager ConfigManager
        {
            get { return _pluginInfoLayer.ConfigManager; }
        }

        internal PluginInfoLayer PluginInfoLayer
        {
            get { return _pluginInfoLayer; }
        }

        /// <summary>
        /// The loader's view of the same discovery: live plugins start, stop and wire their
        /// services through it.
        /// </summary>
        internal PluginLoader PluginLoader
        {
            get { return _pluginLoader; }
        }

        /// <summary>
        /// returns null if not running
        /// </summary>
        internal PRIVOLIALivePlugin GetService( Type t )
        {
            // There are two lookups: the layer's chosen implementation for the service, then that
            // plugin's live instance if it is in the runnable set.
            return FindLivePlugin( _pluginInfoLayer.GetServiceImplementation( t ) );
        }

        /// <summary>
        /// returns null if not running
        /// </summary>
        internal PRIVOLIALivePlugin GetService( String serviceAssemblyQualifiedName )
        {
            return FindLivePlugin( _pluginInfoLayer.GetServiceImplementation( serviceAssemblyQualifiedName ) );
        }

        /// <summary>
        /// Translates a IPluginInfoExtended into a PRIVOLIALivePlugin
        /// </summary>
        internal PRIVOLIALivePlugin FindLivePlugin( IPluginInfoExtended impl )
        {
            if( impl == null ) return null;

            PRIVOLIAPluginStub result;
            // The result is null either when no implementation was given or when that plugin has
            // no stub in the runnable set.
            return _runnablePlugins.TryGetValue( impl.Info.PluginId, out result ) ? result.LiveInternal : null;
        }

        /// <summary>
        /// Translates a loader info into its PRIVOLIALivePlugin, by plugin id.
        /// </summary>
        internal PRIVOLIALivePlugin FindLivePlugin( IPluginLoaderInfo impl )
        {
            return impl == null ? null : FindLivePlugin( impl.Info.PluginId );
        }

        internal PRIVOLIALivePlugin FindLivePlugin( Guid pluginId )
        {
            PRIVOLIAPluginStub result;
            return _runnablePlugins.TryGetValue( pluginId, out result ) ? result.LiveInternal : null;
        }

        #region handle StartStop
        internal bool StartStopHandling
        {
            get { return _startStopCall > 0; }
        }
        internal void StartStopEnter( bool throwError )
        {
            // With throwError false, nesting is allowed and only increases the depth.
            if( throwError && _startStopCall > 0 )
            {
                throw new InvalidOperationException( "Start or Stop must not be called." );
            }
            _startStopCall++;
        }

        internal void StartStopLeave()
        {
            // The guard keeps an unmatched Leave from driving the depth below zero.
            if( _startStopCall > 0 )
            {
                // Only the outermost Leave flushes. For example, Enter(true) gives depth 1,
                // Enter(false) gives 2, the first Leave gives 1 with no events, and the second
                // gives 0, where each runnable stub with a pending change raises Started or
                // Stoped.
                if( --_startStopCall == 0 )
                {
                    foreach( PRIVOLIAPluginStub live in _runnablePlugins.Values )
                    {
                        live.CheckRunningStatus();
                    }
                }
            }
        }
        #endregion

    }
}
