using System;
using System.Collections.Generic;
using JALDATIX.Kernel.Plugin;
using JALDATIX.Plugin;
using JALDATIX.Plugin.Loader;
using PRIVOLIA.Kernel.SharedDictionary;

namespace JALDATIX.Kernel
{
    /// <summary>
    /// Holds the configuration: the shared dictionary (where the user configuration lives under
    /// this object and the machine configuration under the plugin manager) and the plugin statuses.
    /// It is kept in memory: there is nothing to load.
    /// </summary>
    internal class ConfigManager : IPluginLoaderConfiguration
    {
        readonly SharedDictionary _sharedDictionary;
        readonly Dictionary<Guid, ConfigPluginStatus> _statuses;

        internal ConfigManager( PluginInfoLayer layer )
        {
            _sharedDictionary = new SharedDictionary();
            _statuses = new Dictionary<Guid, ConfigPluginStatus>();
        }

        internal SharedDictionary SharedDictionary
        {
            get { return _sharedDictionary; }
        }

        public void EnsureUserSystemLoaded()
        {
        }

        internal void EnsureUserAndMachineConfigurationLoaded()
        {
        }

        /// <summary>
        /// No setting disables a service.
        /// </summary>
        public bool IsServiceDisabled( string assemblyQualifiedName )
        {
            return false;
        }

        /// <summary>
        /// A status never set answers the plugin's default.
        /// </summary>
        public ConfigPluginStatus GetPluginStatus( Guid guid, ConfigPluginStatus defaultConfigPluginStatus )
        {
            ConfigPluginStatus s;
            return _statuses.TryGetValue( guid, out s ) ? s : defaultConfigPluginStatus;
        }

        public void SetPluginStatus( Guid pluginID, ConfigPluginStatus newValue )
        {
            _statuses[pluginID] = newValue;
        }

        /// <summary>
        /// Null: no preferred provider is set, so the info layer takes the first implementation.
        /// </summary>
        internal PluginDiscoveredInfo BestServiceProvider( Type service, PluginDiscoveredInfo[] implementations )
        {
            return null;
        }

        /// <summary>
        /// No preferred provider is set: the first implementation.
        /// </summary>
        public IPluginLoaderInfo BestServiceProvider( IServiceLoaderInfo service )
        {
            return service.Implementations.Count > 0 ? service.Implementations[0] : null;
        }
    }
}
