using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using JALDATIX.Plugin.Discoverer;

namespace JALDATIX.Plugin
{
    /// <summary>
    /// A plugin: something that can be started and stopped.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// False, with a message, when the plugin refuses to start.
        /// </summary>
        bool CanStart( out string message );
        void Start();
        void Stop();
    }

    /// <summary>
    /// A plugin that edits the configuration of another one in a panel.
    /// </summary>
    public interface IPluginEditor : IPlugin
    {
        /// <summary>
        /// The names of the configuration types to edit and the object to edit.
        /// </summary>
        Panel CreatePanel( string[] type, object o );
    }

    /// <summary>
    /// Works out the runnable plugins, editors and services from discovery.
    /// </summary>
    public interface IPluginLoader
    {
    }

    /// <summary>
    /// Changes the configuration the loader reads.
    /// </summary>
    public interface IPluginLoaderConfigurationWriter : IDisposable
    {
        void ChangePluginStatus( Guid guid, ConfigPluginStatus current, ConfigPluginStatus value );
    }

    /// <summary>
    /// The loader's view of a plugin.
    /// </summary>
    public interface IPluginLoaderInfo
    {
        IPluginInfo Info { get; }
        /// <summary>
        /// Null unless the plugin is an editor.
        /// </summary>
        IPluginEditorLoaderInfo AsEditorInfo { get; }
        IAssemblyLoaderInfo AssemblyInfo { get; }
        bool IsRunnable { get; }
        /// <summary>
        /// The plugin's type, once loaded.
        /// </summary>
        Type Type { get; }
        IReadOnlyList<IServiceReferenceLoaderInfo> ServiceReferences { get; }
        IReadOnlyList<IServiceLoaderInfo> Services { get; }
        IReadOnlyList<IPluginLoaderInfo> RunningRequired { get; }
        IReadOnlyList<IPluginLoaderInfo> RunningOptional { get; }
        IReadOnlyList<IPluginLoaderInfo> StoppedRequired { get; }
    }

    /// <summary>
    /// The loader's view of an editor plugin.
    /// </summary>
    public interface IPluginEditorLoaderInfo : IPluginLoaderInfo
    {
        IPluginLoaderInfo EditorOf { get; }
        new IPluginEditorInfo Info { get; }
    }

    /// <summary>
    /// The loader's view of a service.
    /// </summary>
    public interface IServiceLoaderInfo
    {
        IServiceInfo Info { get; }
        IAssemblyLoaderInfo AssemblyInfo { get; }
        IReadOnlyList<IPluginLoaderInfo> Implementations { get; }
        /// <summary>
        /// The implementation chosen among <see cref="Implementations"/>.
        /// </summary>
        IPluginLoaderInfo Implementation { get; }
        Type Type { get; }
        bool EnsureTypeLoaded();
    }

    /// <summary>
    /// The loader's view of a service reference.
    /// </summary>
    public interface IServiceReferenceLoaderInfo
    {
        IServiceReferenceInfo Info { get; }
        IServiceLoaderInfo Reference { get; }
        IPluginLoaderInfo Owner { get; }
    }

    /// <summary>
    /// The loader's view of an assembly.
    /// </summary>
    public interface IAssemblyLoaderInfo
    {
        Assembly LoadedAssembly { get; }
        bool EnsureAssemblyLoaded();
    }
}
