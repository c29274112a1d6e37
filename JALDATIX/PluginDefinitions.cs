using System;
using System.Collections.Generic;
using System.IO;

namespace JALDATIX
{
    /// <summary>
    /// What a plugin requires of a service it references. Read by the kernel's info layer and by
    /// the loader alike.
    /// </summary>
    [Flags]
    public enum PluginRequirements
    {
        None = 0,
        /// <summary>
        /// The service must exist and run for the plugin to be runnable.
        /// </summary>
        RunningRequiredSuccess = 1,
        /// <summary>
        /// The service's implementation is started before the plugin.
        /// </summary>
        StartDependency = 2,
        /// <summary>
        /// The service's implementation is started with the plugin when it can be.
        /// </summary>
        OptionalTryStart = 4,
        Running = RunningRequiredSuccess | StartDependency,
        TryStart = OptionalTryStart,
        MustExist = RunningRequiredSuccess,
        Runtime = RunningRequiredSuccess
    }

    /// <summary>
    /// The configured status of a plugin, one enum for both plugin generations.
    /// </summary>
    public enum ConfigPluginStatus
    {
        NotRunning = 0,
        Manual = NotRunning,
        Destroyed = 1,
        Disabled = Destroyed,
        Running = 2,
        AutomaticStart = Running,
        /// <summary>
        /// Set on a plugin that could not be created.
        /// </summary>
        RuntimeError = 16
    }

    /// <summary>
    /// A file processed by the discoverer.
    /// </summary>
    public interface IAssemblyInfo
    {
        string FileName { get; }
        string AssemblyFullName { get; }
        /// <summary>
        /// Null, or why the file could not be loaded as an assembly.
        /// </summary>
        string LoadError { get; }
        bool HasPluginsOrServices { get; }
    }

    /// <summary>
    /// Finds the plugins and services of the assemblies of a folder.
    /// </summary>
    public interface IPluginDiscoverer
    {
        /// <summary>
        /// Raised at the end of each <see cref="Discover"/>.
        /// </summary>
        event EventHandler DiscoverDone;
        /// <summary>
        /// Processes the dll files of a folder (and of its sub folders when recursive), replacing
        /// what an earlier call found.
        /// </summary>
        void Discover( DirectoryInfo dir, bool recursive );
        /// <summary>
        /// Every processed file, the ones that failed to load included.
        /// </summary>
        IReadOnlyCollection<IAssemblyInfo> AllAssemblies { get; }
        IReadOnlyCollection<IAssemblyInfo> PluginOrServiceAssemblies { get; }
        /// <summary>
        /// One plugin per plugin id: the newest version.
        /// </summary>
        IReadOnlyCollection<Plugin.Discoverer.IPluginInfo> Plugins { get; }
        IReadOnlyCollection<Plugin.Discoverer.IServiceInfo> Services { get; }
        /// <summary>
        /// Null when no plugin has this id.
        /// </summary>
        Plugin.Discoverer.IPluginInfo FindPlugin( Guid pluginId );
    }
}
