using System;
using System.Collections.Generic;

namespace PRIVOLIA.Kernel.SharedDictionary
{
    /// <summary>
    /// Keeps, per (object, plugin identifier), the XML of a Plugin element that the reader skipped,
    /// so that the writer can write it back. Objects are compared by reference.
    /// </summary>
    public class SkippedFragments
    {
        Dictionary<object, Dictionary<Guid, string>> _fragments;

        /// <summary>
        /// Initializes a new empty <see cref="SkippedFragments"/>.
        /// </summary>
        public SkippedFragments()
        {
            _fragments = new Dictionary<object, Dictionary<Guid, string>>( ReferenceComparer.Default );
        }

        /// <summary>
        /// Stores (or replaces) the outer XML of the Plugin element of a (object, plugin) pair.
        /// </summary>
        internal void Store( object o, Guid pluginId, string outerXml )
        {
            Dictionary<Guid, string> plugins;
            if( !_fragments.TryGetValue( o, out plugins ) )
            {
                plugins = new Dictionary<Guid, string>();
                _fragments.Add( o, plugins );
            }
            plugins[pluginId] = outerXml;
        }

        /// <summary>
        /// Drops the fragment of a (object, plugin) pair, if any.
        /// </summary>
        internal bool Remove( object o, Guid pluginId )
        {
            Dictionary<Guid, string> plugins;
            if( !_fragments.TryGetValue( o, out plugins ) || !plugins.Remove( pluginId ) ) return false;
            if( plugins.Count == 0 ) _fragments.Remove( o );
            return true;
        }

        /// <summary>
        /// Gets the fragments of an object (empty when none).
        /// </summary>
        internal IEnumerable<string> GetFragments( object o )
        {
            Dictionary<Guid, string> plugins;
            if( _fragments.TryGetValue( o, out plugins ) ) return plugins.Values;
            return new string[0];
        }
    }
}
