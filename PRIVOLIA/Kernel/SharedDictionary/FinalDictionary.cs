using System;
using System.Collections.Generic;
using JALDATIX.Kernel.Config;

namespace PRIVOLIA.Kernel.SharedDictionary
{
    /// <summary>
    /// The key/value map of one (object, plugin) pair of a <see cref="SharedDictionary"/>.
    /// </summary>
    public class FinalDictionary : IObjectPluginConfig
    {
        SharedDictionary _owner;
        object _obj;
        Guid _pluginId;
        Dictionary<string, object> _values;

        internal FinalDictionary( SharedDictionary owner, object o, Guid pluginId )
        {
            _owner = owner;
            _obj = o;
            _pluginId = pluginId;
            _values = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets or sets a value: a missing key answers null, setting null removes the key.
        /// Setting raises the owner's <see cref="SharedDictionary.Updated"/>.
        /// </summary>
        public object this[string key]
        {
            get
            {
                object v;
                return _values.TryGetValue( key, out v ) ? v : null;
            }
            set { _owner.Set( this, key, value ); }
        }

        /// <summary>
        /// Gets the number of values.
        /// </summary>
        public int Count
        {
            get { return _values.Count; }
        }

        internal object Obj
        {
            get { return _obj; }
        }

        internal Guid PluginId
        {
            get { return _pluginId; }
        }

        /// <summary>
        /// Gets a copy of the keys.
        /// </summary>
        internal ICollection<string> Keys
        {
            get { return new List<string>( _values.Keys ); }
        }

        /// <summary>
        /// Gets the key/value pairs (for the writer).
        /// </summary>
        internal IEnumerable<KeyValuePair<string, object>> Entries
        {
            get { return _values; }
        }

        internal void DoSet( string key, object value )
        {
            if( value == null ) _values.Remove( key );
            else _values[key] = value;
        }

        internal void Clear()
        {
            _values.Clear();
        }
    }
}
