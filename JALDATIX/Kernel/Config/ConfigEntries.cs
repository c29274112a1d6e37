using System;

namespace JALDATIX.Kernel.Config
{
    /// <summary>
    /// One configuration value: the object it is attached to, the plugin that owns it, its key and its value.
    /// </summary>
    public interface IConfigEntry
    {
        /// <summary>
        /// Gets the object the value is attached to.
        /// </summary>
        object Obj { get; }

        /// <summary>
        /// Gets the identifier of the plugin that owns the value.
        /// </summary>
        Guid PluginId { get; }

        /// <summary>
        /// Gets the key of the value.
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Gets the value (null when the value has been removed).
        /// </summary>
        object Value { get; }
    }

    /// <summary>
    /// The configuration of one plugin for one object.
    /// </summary>
    public interface IObjectPluginConfig
    {
        /// <summary>
        /// Gets or sets a value. Getting a missing key answers null; setting null removes the key.
        /// </summary>
        object this[string key] { get; set; }

        /// <summary>
        /// Gets the number of values.
        /// </summary>
        int Count { get; }
    }

    /// <summary>
    /// Carries the <see cref="IConfigEntry"/> that changed.
    /// </summary>
    public class ConfigChangedEventArgs : EventArgs
    {
        IConfigEntry _entry;

        /// <summary>
        /// Initializes a new <see cref="ConfigChangedEventArgs"/>.
        /// </summary>
        public ConfigChangedEventArgs( IConfigEntry entry )
        {
            _entry = entry;
        }

        /// <summary>
        /// Gets the entry that changed.
        /// </summary>
        public IConfigEntry Entry
        {
            get { return _entry; }
        }
    }
}
