/*
 * Declares the settings a plugin loader consults: the user system, disabled services, stored
 * plugin status with a fallback, and a preferred provider per service.
 */
using System;

namespace JALDATIX.Plugin.Loader
{
    public interface IPluginLoaderConfiguration
    {
        void EnsureUserSystemLoaded();
        bool IsServiceDisabled( string assemblyQualifiedName );
        ConfigPluginStatus GetPluginStatus( Guid guid, ConfigPluginStatus defaultConfigPluginStatus );
        IPluginLoaderInfo BestServiceProvider( IServiceLoaderInfo service );
        void SetPluginStatus( Guid pluginID, ConfigPluginStatus newValue );
    }
}
