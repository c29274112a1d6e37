using System;
using System.Collections.Generic;
using JALDATIX.Kernel.Config;

namespace PRIVOLIA.Kernel.SharedDictionary
{
    /// <summary>
    /// Holds configuration values per (object, plugin identifier, key). Objects are compared by reference.
    /// </summary>
    public class SharedDictionary
    {
        Dictionary<object, Dictionary<Guid, FinalDictionary>> _objects;

        /// <summary>
        /// Raised whenever a value is added, replaced or removed.
        /// </summary>
        public event EventHandler<ConfigChangedEventArgs> Updated;

        /// <summary>
        /// Initializes a new empty <see cref="SharedDictionary"/>.
        /// </summary>
        public SharedDictionary()
        {
            _objects = new Dictionary<object, Dictionary<Guid, FinalDictionary>>( ReferenceComparer.Default );
        }

        /// <summary>
        /// Stores (adds or replaces) a value and raises <see cref="Updated"/>. A null value removes the key.
        /// </summary>
        public void Add( object o, Guid pluginId, string key, object value )
        {
            FinalDictionary d = Find( o, pluginId );
            if( d == null ) d = new FinalDictionary( this, o, pluginId );
            Set( d, key, value );
        }

        /// <summary>
        /// Gets the values of a (object, plugin) pair, or null when nothing was stored for it.
        /// </summary>
        public FinalDictionary GetFinalDictionary( object o, Guid pluginId )
        {
            return Find( o, pluginId );
        }

        /// <summary>
        /// Gets the configuration of a (object, plugin) pair, created empty when absent. Never null.
        /// </summary>
        public IObjectPluginConfig GetObjectPluginConfig( object o, Guid pluginId )
        {
            FinalDictionary d = Find( o, pluginId );
            if( d == null )
            {
                d = new FinalDictionary( this, o, pluginId );
                Register( d );
            }
            return d;
        }

        /// <summary>
        /// Removes every value of every plugin for an object. When <paramref name="raiseUpdated"/> is true,
        /// <see cref="Updated"/> is raised once per removed key with a null value.
        /// </summary>
        public void Remove( object o, bool raiseUpdated )
        {
            Dictionary<Guid, FinalDictionary> plugins;
            if( !_objects.TryGetValue( o, out plugins ) ) return;
            _objects.Remove( o );
            List<ConfigEntry> removed = new List<ConfigEntry>();
            foreach( FinalDictionary d in plugins.Values )
            {
                foreach( string key in d.Keys ) removed.Add( new ConfigEntry( o, d.PluginId, key, null ) );
                d.Clear();
            }
            if( raiseUpdated )
            {
                foreach( ConfigEntry e in removed ) RaiseUpdated( e );
            }
        }

        /// <summary>
        /// Gets the dictionaries of the plugins that hold data for an object (empty when none).
        /// </summary>
        internal IEnumerable<FinalDictionary> GetFinalDictionaries( object o )
        {
            Dictionary<Guid, FinalDictionary> plugins;
            if( _objects.TryGetValue( o, out plugins ) ) return plugins.Values;
            return new FinalDictionary[0];
        }

        /// <summary>
        /// Sets (or removes, when value is null) a value of the pair of a dictionary and raises <see cref="Updated"/>.
        /// The dictionary is registered when its pair has none (it may have been dropped by <see cref="Remove"/>).
        /// </summary>
        internal void Set( FinalDictionary d, string key, object value )
        {
            FinalDictionary current = Find( d.Obj, d.PluginId );
            if( current != null ) d = current;
            else if( value != null ) Register( d );
            d.DoSet( key, value );
            RaiseUpdated( new ConfigEntry( d.Obj, d.PluginId, key, value ) );
        }

        FinalDictionary Find( object o, Guid pluginId )
        {
            Dictionary<Guid, FinalDictionary> plugins;
            FinalDictionary d;
            if( _objects.TryGetValue( o, out plugins ) && plugins.TryGetValue( pluginId, out d ) ) return d;
            return null;
        }

        void Register( FinalDictionary d )
        {
            Dictionary<Guid, FinalDictionary> plugins;
            if( !_objects.TryGetValue( d.Obj, out plugins ) )
            {
                plugins = new Dictionary<Guid, FinalDictionary>();
                _objects.Add( d.Obj, plugins );
            }
            plugins[d.PluginId] = d;
        }

        void RaiseUpdated( IConfigEntry e )
        {
            EventHandler<ConfigChangedEventArgs> h = Updated;
            if( h != null ) h( this, new ConfigChangedEventArgs( e ) );
        }
    }
}
