using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JALDATIX.Kernel.Config;
using JALDATIX.Model;

namespace JALDATIX.Kernel.Plugin
{
    /// <summary>
    /// The targets a plugin's configuration can be attached to, one bit each (the info layer's
    /// editor map has one slot per bit).
    /// </summary>
    [Flags]
    public enum ConfigTypeDescriptor
    {
        None = 0,
        Machine = 1,
        User = 2,
        Context = 4,
        Keyboard = 8,
        Zone = 16,
        Key = 32,
        ActualKey = 64,
        KeyboardLayout = 128,
        ZoneLayout = 256,
        KeyLayout = 512,
        ActualKeyLayout = 1024
    }

    /// <summary>
    /// What the plugin attribute says of a plugin.
    /// </summary>
    public interface IPluginInfo
    {
        Guid PluginId { get; }
        string PublicName { get; }
        string Description { get; }
        Version Version { get; }
        ConfigPluginStatus DefaultPluginStatus { get; }
        Uri RefUrl { get; }
        IReadOnlyList<string> Categories { get; }
        IPluginInfo Clone();
    }

    /// <summary>
    /// What the editor attribute says of an editor plugin.
    /// </summary>
    public interface IPluginEditorInfo
    {
        /// <summary>
        /// The id of the plugin whose configuration it edits.
        /// </summary>
        Guid EditorOf { get; }
        ConfigTypeDescriptor AvailableTypes { get; }
    }

    /// <summary>
    /// A service: an interface that extends <see cref="ICKService"/>.
    /// </summary>
    public interface IServiceInfo
    {
        Type Service { get; }
    }

    /// <summary>
    /// A plugin property marked with <see cref="ServiceAttribute"/>.
    /// </summary>
    public interface IServiceReferenceInfo
    {
        string PropertyName { get; }
        Type ResolvedType { get; }
        PluginRequirements Requirements { get; }
    }

    /// <summary>
    /// A discovered plugin with what the info layer computed for it.
    /// </summary>
    public interface IPluginInfoExtended
    {
        IPluginInfo Info { get; }
        IPluginEditorInfo EditorInfo { get; }
        IAssemblyInfo AssemblyInfo { get; }
        Type PluginType { get; }
        IReadOnlyList<IServiceReferenceInfo> ServiceReferences { get; }
        IReadOnlyList<IServiceInfo> Services { get; }
        /// <summary>
        /// The plugins to start before this one, the deepest first.
        /// </summary>
        IReadOnlyList<IPluginInfoExtended> RunningRequired { get; }
        IReadOnlyList<IPluginInfoExtended> RunningOptional { get; }
        /// <summary>
        /// The plugins that must stop when this one stops.
        /// </summary>
        IReadOnlyList<IPluginInfoExtended> StopRequired { get; }
    }

    /// <summary>
    /// The discovered plugins and the runnable ones.
    /// </summary>
    public interface IPluginInfoLayer
    {
        IReadOnlyCollection<IPluginInfoExtended> Existing { get; }
        IReadOnlyCollection<IPluginInfoExtended> OldVersions { get; }
        IReadOnlyCollection<IPluginInfoExtended> Runnable { get; }
        IReadOnlyCollection<IPluginInfoExtended> NotRunnable { get; }
        IReadOnlyCollection<IPluginInfoExtended> RunnableEditorsFor( ConfigTypeDescriptor ct );
        bool IsPluginDisabled( Guid pluginID );
        bool IsRunnablePlugin( Guid p );
    }

    /// <summary>
    /// The categories named by the plugins.
    /// </summary>
    public interface ICategoryManager
    {
        IReadOnlyCollection<string> Categories { get; }
        IReadOnlyList<IPluginInfoExtended> PluginsOf( string category );
    }

    /// <summary>
    /// Discovers, starts, stops and configures the plugins of a context.
    /// </summary>
    public interface IPluginManager
    {
        IPluginInfoLayer InfoLayer { get; }
        IPluginDiscoverer Discoverer { get; }
        ICategoryManager CategoryManager { get; }
        /// <summary>
        /// Starts the plugins whose status is Running, once unless restart is set.
        /// </summary>
        void AutoStart( bool restart );
        PRIVOLIAPluginStub this[Guid pluginID] { get; }
        ICollection<PRIVOLIAPluginStub> Plugins { get; }
        ICollection<PRIVOLIAPluginStub> RunnablePlugins { get; }
        IReadOnlyList<PRIVOLIAPluginStub> GetEditorPlugins( ConfigTypeDescriptor t );
        IReadOnlyList<PRIVOLIAPluginStub> GetEditorPlugins( ConfigTypeDescriptor t, Guid pluginID );
        void StopAllPlugins();
    }

    /// <summary>
    /// Marks the interfaces that are services.
    /// </summary>
    public interface ICKService
    {
    }

    /// <summary>
    /// A plugin of the kernel: it receives the live plugin that runs it.
    /// </summary>
    public interface ICVKPlugin : JALDATIX.Plugin.IPlugin
    {
        ICVKLivePluginProxy Proxy { get; set; }
    }

    /// <summary>
    /// An editor plugin of the kernel: it also receives the live plugin it edits.
    /// </summary>
    public interface ICVKPluginEditor : JALDATIX.Plugin.IPluginEditor
    {
        ICVKLiveEditedPluginProxy EditedProxy { get; set; }
    }

    /// <summary>
    /// A plugin instance as the kernel runs it.
    /// </summary>
    public interface ICVKLivePlugin
    {
        IContext Context { get; }
        IPluginConfigAccessor Config { get; }
        IPluginInfo PluginInfo { get; }
        string LastError { get; }
        bool IsRunning { get; }
        bool CanStart();
        bool Start();
        void Stop();
        /// <summary>
        /// Null unless the plugin is an editor.
        /// </summary>
        ICVKLiveEdition Edition { get; }
    }

    /// <summary>
    /// The live plugin as its own plugin sees it.
    /// </summary>
    public interface ICVKLivePluginProxy : ICVKLivePlugin
    {
        JALDATIX.Plugin.IPlugin Instance { get; }
        string StoragePath { get; }
    }

    /// <summary>
    /// The live plugin as an editor of it sees it.
    /// </summary>
    public interface ICVKLiveEditedPluginProxy : ICVKLivePluginProxy
    {
    }

    /// <summary>
    /// The editing side of a live editor plugin.
    /// </summary>
    public interface ICVKLiveEdition : ICVKLivePlugin
    {
        Panel CreatePanel( string[] type, object o );
        IPluginConfigAccessor EditedPluginConfig { get; }
    }

    /// <summary>
    /// A live plugin, whatever side it is seen from.
    /// </summary>
    public interface ICVKLivePluginEditor : ICVKLiveEditedPluginProxy, ICVKLiveEdition
    {
    }

    /// <summary>
    /// Marks a plugin property that receives a service.
    /// </summary>
    [AttributeUsage( AttributeTargets.Property, AllowMultiple = false, Inherited = true )]
    public class ServiceAttribute : Attribute
    {
        PluginRequirements _requires;

        public ServiceAttribute()
        {
        }

        public ServiceAttribute( PluginRequirements requires )
        {
            _requires = requires;
        }

        public PluginRequirements Requires
        {
            get { return _requires; }
            set { _requires = value; }
        }
    }
}
