using System;
using CK.Core;
using JALDATIX.Plugin;

namespace JALDATIX.Kernel.Plugin
{
    /// <summary>
    /// A stub exists for every discovered plugin; its live instance exists only while the plugin is
    /// runnable.
    /// </summary>
    public class PRIVOLIAPluginStub
    {
        PRIVOLIAPluginManager _manager;
        PluginDiscoveredInfo _infoExtended;
        PRIVOLIALivePlugin _livePlugin;

        internal bool _runningStatusChanged;

        /// <summary>
        /// Raised after stop. Not raised while Context is stopping plugins.
        /// </summary>
        public event EventHandler Stoped;

        /// <summary>
        /// Raised after start. Not raised while Context is starting plugins.
        /// </summary>
        public event EventHandler Started;

        internal PRIVOLIAPluginStub( PRIVOLIAPluginManager m, PluginDiscoveredInfo info )
        {
            _manager = m;
            _infoExtended = info;
        }

        internal Context Context
        {
            get { return _manager.Context; }
        }

        public IPluginInfoExtended Info
        {
            get { return _infoExtended; }
        }

        internal PluginDiscoveredInfo InfoExtended
        {
            get { return _infoExtended; }
        }

        public IPluginInfo PluginInfo
        {
            get { return _infoExtended.Info; }
        }

        public ConfigPluginStatus Status
        {
            get { return _manager.PluginInfoLayer.GetPluginStatus(_infoExtended.Info); }
            set
            {
                // Destroying a running plugin stops it before the status change triggers a
                // recompute.
                ConfigPluginStatus current = _manager.PluginInfoLayer.GetPluginStatus( _infoExtended.Info );
                if( current != value)
                {
                    if( _livePlugin != null && value == ConfigPluginStatus.Destroyed )
                    {
                        _livePlugin.Stop();
                    }
                    _manager.PluginLoader.ChangePluginStatus( _infoExtended.Info.PluginId, current, value );
                    _manager.PluginInfoLayer.ChangePluginStatus( _infoExtended.Info.PluginId, current, value );
                }
            }
        }

        /// <summary>
        /// The loader's view of this plugin, looked up by id since each discovery builds new ones;
        /// the editor's view when the plugin is an editor.
        /// </summary>
        public IPluginLoaderInfo LoaderInfo
        {
            get
            {
                IPluginLoaderInfo found = null;
                foreach( IPluginLoaderInfo p in _manager.PluginLoader.ExistingPlugins )
                {
                    if( p.Info.PluginId == _infoExtended.Info.PluginId ) found = p;
                }
                return found;
            }
        }

        public ICVKLivePlugin Live
        {
            get { return _livePlugin; }
        }

        internal PRIVOLIALivePlugin LiveInternal
        {
            get { return _livePlugin; }
            set
            {
                // A live plugin that is dropped no longer hears the configuration changes.
                if( value == null && _livePlugin != null ) ( (JALDATIX.Kernel.Config.PluginConfigAccessor)_livePlugin.Config ).Detach();
                _livePlugin = value;
            }
        }

        public ICVKLiveEdition Edition
        {
            // Null when there is no live instance.
            get { return _livePlugin != null ? _livePlugin.Edition : null; }
        }

        internal PRIVOLIAPluginManager Manager
        {
            get { return _manager; }
        }

        /// <summary>
        /// Ensures that the plugin is instantiated. If instantiation
        /// fails, false is returned.
        /// </summary>
        /// <returns></returns>
        internal bool EnsureLive()
        {
            // A constructor failure is caught and reported as false, so the caller can mark the
            // plugin RuntimeError.
            if( _livePlugin == null )
            {
                try
                {
                    _livePlugin = new PRIVOLIALivePlugin( this );
                }
                catch( Exception )
                {
                    return false;
                }
            }
            return true;
        }

        internal void CheckRunningStatus()
        {
            if( _runningStatusChanged )
            {
                // Assumes a live instance whenever the flag is set.
                if( _livePlugin.IsRunning )
                {
                    if( Started != null ) Started( this, new EventArgs() );
                }
                else
                {
                    if( Stoped != null ) Stoped( this, new EventArgs() );
                }
                _runningStatusChanged = false;
            }
        }
    }
}
