using System;

namespace PRIVOLIA.Kernel.SharedDictionary
{
    /// <summary>
    /// Lets the owner of a <see cref="SharedDictionaryReader"/> choose what is read.
    /// </summary>
    public interface ISharedDictionaryReaderContext
    {
        /// <summary>
        /// True to keep the configuration of the plugin as a skipped fragment instead of reading it.
        /// </summary>
        bool SkipPluginConfig( Guid p );

        /// <summary>
        /// Filters (or changes) the description of a value about to be read. Null skips the value.
        /// </summary>
        XmlReadElementObjectInfo FilterInfo( object o, Guid pluginID, XmlReadElementObjectInfo info );
    }
}
