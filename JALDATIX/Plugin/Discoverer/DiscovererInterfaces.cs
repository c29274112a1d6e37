using System.Collections.Generic;

namespace JALDATIX.Plugin.Discoverer
{
    /// <summary>
    /// A discovered plugin as the loader reads it.
    /// </summary>
    public interface IPluginInfo : JALDATIX.Kernel.Plugin.IPluginInfo
    {
        /// <summary>
        /// This plugin as an editor, or null for a plain plugin.
        /// </summary>
        IPluginEditorInfo AsEditorInfo { get; }
        IAssemblyInfo AssemblyInfo { get; }
        IEnumerable<IServiceReferenceInfo> ServiceReferences { get; }
        IEnumerable<IServiceInfo> Services { get; }
        bool HasError { get; }
        string PluginFullName { get; }
        /// <summary>
        /// The name of the plugin's writable IContext property, or null.
        /// </summary>
        string RequireContext { get; }
        /// <summary>
        /// The name of the plugin's writable IPluginConfigAccessor property, or null.
        /// </summary>
        string RequireConfiguration { get; }
        /// <summary>
        /// Whether the plugin declares a public one-parameter OnConfigurationChanged.
        /// </summary>
        bool RegisterOnConfigurationChanged { get; }
    }

    /// <summary>
    /// A discovered editor plugin as the loader reads it.
    /// </summary>
    public interface IPluginEditorInfo : JALDATIX.Kernel.Plugin.IPluginEditorInfo, IPluginInfo
    {
        /// <summary>
        /// The names of the configuration types it edits.
        /// </summary>
        string[] EditableObjectTypes { get; }
        /// <summary>
        /// Whether it receives the edited plugin's configuration in its EditedConfiguration property.
        /// </summary>
        bool EditedConfiguration { get; }
    }

    /// <summary>
    /// A discovered service as the loader reads it.
    /// </summary>
    public interface IServiceInfo : JALDATIX.Kernel.Plugin.IServiceInfo
    {
        string AssemblyQualifiedName { get; }
        string ServiceFullName { get; }
        IAssemblyInfo AssemblyInfo { get; }
        IEnumerable<IPluginInfo> Implementations { get; }
    }

    /// <summary>
    /// A discovered service reference as the loader reads it.
    /// </summary>
    public interface IServiceReferenceInfo : JALDATIX.Kernel.Plugin.IServiceReferenceInfo
    {
        IPluginInfo Owner { get; }
        IServiceInfo Reference { get; }
    }
}
