/*
 * Abstract base for plugins that holds the live proxy given to it and passes configuration changes
 * from that proxy to an overridable hook. Setting Proxy moves the ConfigChanged subscription from
 * the old proxy to the new one and calls OnProxyChanged in between.
 */
using System;
using JALDATIX.Kernel.Config;

namespace JALDATIX.Kernel.Plugin
{
    /// <summary>
    /// Base for plugins.
    /// </summary>
    public abstract class PRIVOLIAPluginBase : ICVKPlugin
    {
        ICVKLivePluginProxy _proxy;

        public abstract void Start();

        public abstract void Stop();

        public ICVKLivePluginProxy Proxy
        {
            get { return _proxy; }
            set
            {
                if( _proxy != null )
                {
                    // A fresh delegate can unsubscribe because delegates compare equal by target
                    // and method.
                    _proxy.Config.ConfigChanged -= new EventHandler<ConfigChangedEventArgs> (this.OnConfigChanged);
                }
                _proxy = value;
                // This runs after the field is updated but before the new proxy's config is
                // subscribed, so a change raised from inside it is not delivered.
                OnProxyChanged( );
                if( _proxy != null )
                {
                    _proxy.Config.ConfigChanged += new EventHandler<ConfigChangedEventArgs> (this.OnConfigChanged);
                }
            }
        }

        public JALDATIX.Model.IContext Context
        {
            get { return _proxy.Context; }
        }

        protected virtual void OnProxyChanged( )
        {
        }

        void OnConfigChanged( object sender, ConfigChangedEventArgs e )
        {
            OnConfigChanged( e.Entry );
        }

        protected virtual void OnConfigChanged( IConfigEntry e )
        {
        }

        public virtual bool CanStart( out string message )
        {
            message = null;
            return true;
        }
    }
}
