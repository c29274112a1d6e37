/*
 * Gives one live plugin its view of the shared configuration dictionary: every read goes through
 * Get, which asks the dictionary for the config held under this plugin's id on a given object.
 * Machine, User and Context configs are fetched once and cached, while keyboard objects are looked
 * up again on every access. Changes reported by the dictionary are filtered down to this plugin's
 * id and raised again as ConfigChanged. The constructor subscribes to the dictionary and Detach
 * removes that subscription.
 */
using System;
using JALDATIX.Kernel.Plugin;
using JALDATIX.Model;

namespace JALDATIX.Kernel.Config
{
    // Provide each plugin with an instance of an object that can help with configuration.
    // When requesting user config, it's a tightly coupled access.
    // When requesting keyboard, it's a loosely coupled access - everything is verified each time.
    internal class PluginConfigAccessor : IPluginConfigAccessor
    {
        /// <summary>
        /// Backing delegate for ConfigChanged; it stays null until a first handler is added, which
        /// is why the forwarding code checks it.
        /// </summary>
        event EventHandler<ConfigChangedEventArgs> _configChanged;
        PRIVOLIALivePlugin _plugin;
        /// <summary>
        /// Lazily filled caches for the three fixed configs; once set, they are never refreshed.
        /// </summary>
        IObjectPluginConfig _machine, _user, _context;

        public event EventHandler<ConfigChangedEventArgs> ConfigChanged
        {
            add { _configChanged += value; }
            remove { _configChanged -= value; }
        }

        internal PluginConfigAccessor( PRIVOLIALivePlugin p )
        {
            // The dictionary's event now references this accessor, so it stays reachable until
            // Detach removes the same handler.
            _plugin = p;
            // Subscribes until the manager drops the live plugin (see Detach).
            _plugin.Manager.ConfigManager.SharedDictionary.Updated += OnSharedDictionaryUpdated;
        }

        /// <summary>
        /// Stops following the shared dictionary: the live plugin is dropped.
        /// </summary>
        internal void Detach()
        {
            _plugin.Manager.ConfigManager.SharedDictionary.Updated -= OnSharedDictionaryUpdated;
        }

        void OnSharedDictionaryUpdated( object sender, ConfigChangedEventArgs e )
        {
            // The dictionary reports changes for every plugin; only entries whose PluginId matches
            // this plugin's are passed on, with this accessor as the sender.
            if( e.Entry.PluginId == _plugin.PluginInfo.PluginId && _configChanged != null ) _configChanged( this, e );
        }

        IObjectPluginConfig Get( object o )
        {
            // Every config object is keyed by the pair (object, plugin id), so two plugins asking
            // about the same key get separate configs.
            return _plugin.Manager.ConfigManager.SharedDictionary.GetObjectPluginConfig( o, _plugin.PluginInfo.PluginId );
        }

        public IObjectPluginConfig Machine
        {
            // Machine config is keyed by the plugin manager object itself.
            get { return _machine ?? (_machine = Get( _plugin.Manager )); }
        }

        public IObjectPluginConfig User
        {
            // User config is keyed by the ConfigManager, which is a different key from the Machine
            // config.
            get { return _user ?? (_user = Get( _plugin.Manager.ConfigManager )); }
        }

        public IObjectPluginConfig Context
        {
            get { return _context ?? (_context = Get( _plugin.Context )); }
        }

        public IObjectPluginConfig this[IKeyboard o]
        {
            // Not cached, since keyboards, zones and keys can come and go.
            get { return Get( o ); }
        }

        public IObjectPluginConfig this[IKeyboardZone o]
        {
            get { return Get( o ); }
        }

        public IObjectPluginConfig this[IKey o]
        {
            get { return Get( o ); }
        }

        public IObjectPluginConfig this[IActualKey o]
        {
            get { return Get( o ); }
        }

        public IObjectPluginConfig this[IKeyboardLayout o]
        {
            get { return Get( o ); }
        }

        public IObjectPluginConfig this[IKeyboardZoneLayout o]
        {
            get { return Get( o ); }
        }

        public IObjectPluginConfig this[IKeyLayout o]
        {
            get { return Get( o ); }
        }
        
        public IObjectPluginConfig this[IActualKeyLayout o]
        {
            get { return Get( o ); }
        }


        /// <summary>
        /// Walks from the most specific object towards the most general and returns the first
        /// non-null value, so a value of null counts as missing. For example, starting from an
        /// actual key when only its keyboard holds "Color", the walk checks the actual key, its
        /// current layout, the key, its current layout, the zone, the zone's current layout and
        /// then the keyboard, and returns the keyboard's value.
        /// </summary>
        public object FindClosestValue( string key, object target )
        {
            object val;
            if( target is IActualKey )
            {
                if( (val = Get( target as IActualKey )[key]) != null ) return val;
                target = (target as IActualKey).CurrentLayout;
            }
            if( target is IActualKeyLayout )
            {
                if( (val = Get( target as IActualKeyLayout )[key]) != null ) return val;
                target = (target as IActualKeyLayout).Key;
            }
            if( target is IKey )
            {
                if( (val = Get( target as IKey )[key]) != null ) return val;
                target = (target as IKey).CurrentLayout;
            }
            if( target is IKeyLayout )
            {
                if( (val = Get( target as IKeyLayout )[key]) != null ) return val;
                // A key layout moves up to its zone through the zone layout, not through the key.
                target = (target as IKeyLayout).KeyboardZoneLayout.Zone;
            }
            if( target is IKeyboardZone )
            {
                if( (val = Get( target as IKeyboardZone )[key]) != null ) return val;
                target = (target as IKeyboardZone).CurrentLayout;
            }
            if( target is IKeyboardZoneLayout )
            {
                if( (val = Get( target as IKeyboardZoneLayout )[key]) != null ) return val;
                target = (target as IKeyboardZoneLayout).Keyboard;
            }
            if( target is IKeyboard )
            {
                if( (val = Get( target as IKeyboard )[key]) != null ) return val;
                target = (target as IKeyboard).CurrentLayout;
            }
            if( target is IKeyboardLayout )
            {
                if( (val = Get( target as IKeyboardLayout )[key]) != null ) return val;
            }
            // A Context target reads the Context config; any other miss, including a keyboard
            // layout with no value, falls back to the User config.
            if( target is JALDATIX.Kernel.Context ) return Context[key];
            return User[key];
        }
    }
}
