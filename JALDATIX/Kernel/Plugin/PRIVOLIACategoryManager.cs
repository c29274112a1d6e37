/*
 * Answers category queries by walking the info layer's existing plugins on every call; nothing is
 * cached between calls, so each answer reflects the plugin list at that moment.
 */
using System;
using System.Collections.Generic;
using CK.Core;

namespace JALDATIX.Kernel.Plugin
{
    /// <summary>
    /// The categories named by the existing plugins, and the plugins of each.
    /// </summary>
    internal class PRIVOLIACategoryManager : ICategoryManager
    {
        readonly PRIVOLIAPluginManager _manager;

        internal PRIVOLIACategoryManager( PRIVOLIAPluginManager manager )
        {
            _manager = manager;
        }

        /// <summary>
        /// Sorted, each name once.
        /// </summary>
        public IReadOnlyCollection<string> Categories
        {
            get
            {
                // A sorted set merges a category that several plugins name into one entry and
                // keeps the names in order. Plugins whose category list is null are skipped.
                var names = new SortedSet<string>();
                foreach( IPluginInfoExtended p in _manager.PluginInfoLayer.Existing )
                {
                    if( p.Info.Categories != null ) names.UnionWith( p.Info.Categories );
                }
                return names;
            }
        }

        public IReadOnlyList<IPluginInfoExtended> PluginsOf( string category )
        {
            var result = new List<IPluginInfoExtended>();
            foreach( IPluginInfoExtended p in _manager.PluginInfoLayer.Existing )
            {
                if( p.Info.Categories != null && p.Info.Categories.Contains( category ) ) result.Add( p );
            }
            // Wraps an array copy of the matches, compared by exact string equality. A category
            // that no plugin names gives an empty list.
            return new ReadOnlyListOnIList<IPluginInfoExtended>( result.ToArray() );
        }
    }
}
