/*
 * Holds one changed value, fixed at construction, as the object, plugin id, key and value that
 * SharedDictionary.Set and Remove pass to Updated. Remove gives a null value for each key it
 * drops.
 */
using System;
using JALDATIX.Kernel.Config;

namespace PRIVOLIA.Kernel.SharedDictionary
{
    /// <summary>
    /// The <see cref="IConfigEntry"/> that <see cref="SharedDictionary.Updated"/> carries.
    /// </summary>
    internal class ConfigEntry : IConfigEntry
    {
        object _obj;
        Guid _pluginId;
        string _key;
        object _value;

        internal ConfigEntry( object o, Guid pluginId, string key, object value )
        {
            _obj = o;
            _pluginId = pluginId;
            _key = key;
            _value = value;
        }

        public object Obj
        {
            get { return _obj; }
        }

        public Guid PluginId
        {
            get { return _pluginId; }
        }

        public string Key
        {
            get { return _key; }
        }

        public object Value
        {
            get { return _value; }
        }
    }
}
