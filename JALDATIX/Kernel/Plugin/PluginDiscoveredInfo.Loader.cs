/*
 * Presents a discovered plugin to the loader through the loader's own interfaces, working as a
 * bridge. The kernel's info members forward to Info and EditorInfo, while the loader's members are
 * computed from fields or by reflecting over the plugin type. LinkServices is meant to be called
 * with one dictionary shared across plugins, so that each service type ends up as a single
 * ServiceInfo that gathers every plugin implementing it. Service references are then pointed at
 * those same shared instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CK.Core;
using JALDATIX.Kernel.Config;
using JALDATIX.Model;
using D = JALDATIX.Plugin.Discoverer;

namespace JALDATIX.Kernel.Plugin
{
    /// <summary>
    /// The loader's view of a discovered plugin: every instance is an editor info for the loader,
    /// and <see cref="D.IPluginInfo.AsEditorInfo"/> is null for a plain plugin.
    /// </summary>
    internal partial class PluginDiscoveredInfo : D.IPluginEditorInfo
    {
        /// <summary>
        /// The plugins to start before this one, the deepest first.
        /// </summary>
        public IReadOnlyList<IPluginInfoExtended> RunningRequired
        {
            get { return _runningRequired; }
        }

        /// <summary>
        /// Replaces each service of this plugin by the one <see cref="ServiceInfo"/> of its type,
        /// registers this plugin as one of its implementations and links each service reference
        /// to the service of its property type.
        /// </summary>
        internal void LinkServices( Dictionary<Type, ServiceInfo> services )
        {
            var linked = new List<IServiceInfo>();
            foreach( ServiceInfo s in _services )
            {
                // Known adds the service on first sight, so later plugins reuse the same entry. If
                // plugins A and B both expose IFoo, A creates the entry and B finds it, leaving A
                // then B as its implementations.
                ServiceInfo known = Known( services, s.Service );
                known.AddImplementation( this );
                linked.Add( known );
            }
            // The list is copied into an array before it is wrapped, so later changes to the local
            // list do not show through.
            _services = new ReadOnlyListOnIList<IServiceInfo>( linked.ToArray() );
            foreach( ServiceReferenceInfo r in _serviceReferences )
            {
                // A reference whose type does not resolve keeps whatever _reference it already
                // had.
                if( r.AttemptResolveType() ) r._reference = Known( services, r.ResolvedType );
            }
        }

        /// <summary>
        /// A service is known by its interface type and that type's own assembly: a type that no
        /// discovered assembly gave is known with the assembly it comes from.
        /// </summary>
        static ServiceInfo Known( Dictionary<Type, ServiceInfo> services, Type t )
        {
            ServiceInfo known;
            // A type missing from the dictionary is registered with an assembly info built from
            // the file its assembly was loaded from.
            if( !services.TryGetValue( t, out known ) ) services.Add( t, known = new ServiceInfo( PRIVOLIAPluginAssemblyInfo.DoProcess( new FileInfo( t.Assembly.Location ) ), t ) );
            return known;
        }

        internal void Serialize( BinaryWriter w )
        {
            // The layout is the type name, then a flag, then either the error text or the plugin
            // id as a string. A reader must read these values back in the same order.
            w.Write( _pluginType.AssemblyQualifiedName );
            w.Write( _error != null );
            if( _error != null ) w.Write( _error );
            else w.Write( Info.PluginId.ToString() );
        }

        string FindWritableProperty( Type propertyType )
        {
            foreach( PropertyInfo p in _pluginType.GetProperties() )
            {
                // Returns the first match in GetProperties order, or null when there is none. Only
                // an exact property type counts, not a derived one.
                if( p.PropertyType == propertyType && p.CanWrite ) return p.Name;
            }
            return null;
        }

        #region IPluginInfo and IPluginEditorInfo of the kernel

        Guid IPluginInfo.PluginId { get { return Info.PluginId; } }

        string IPluginInfo.PublicName { get { return Info.PublicName; } }

        string IPluginInfo.Description { get { return Info.Description; } }

        Version IPluginInfo.Version { get { return Info.Version; } }

        ConfigPluginStatus IPluginInfo.DefaultPluginStatus { get { return Info.DefaultPluginStatus; } }

        Uri IPluginInfo.RefUrl { get { return Info.RefUrl; } }

        IReadOnlyList<string> IPluginInfo.Categories { get { return Info.Categories; } }

        IPluginInfo IPluginInfo.Clone() { return Info.Clone(); }

        /// <summary>
        /// A plain plugin answers Guid.Empty here, and None for AvailableTypes.
        /// </summary>
        Guid IPluginEditorInfo.EditorOf { get { return EditorInfo != null ? EditorInfo.EditorOf : Guid.Empty; } }

        ConfigTypeDescriptor IPluginEditorInfo.AvailableTypes { get { return EditorInfo != null ? EditorInfo.AvailableTypes : ConfigTypeDescriptor.None; } }

        #endregion

        #region IPluginInfo and IPluginEditorInfo of the loader

        /// <summary>
        /// Answers this object for an editor, so the loader's editor members come from the same
        /// instance.
        /// </summary>
        D.IPluginEditorInfo D.IPluginInfo.AsEditorInfo { get { return EditorInfo != null ? this : null; } }

        IAssemblyInfo D.IPluginInfo.AssemblyInfo { get { return _assembly; } }

        IEnumerable<D.IServiceReferenceInfo> D.IPluginInfo.ServiceReferences
        {
            get { foreach( ServiceReferenceInfo r in _serviceReferences ) yield return r; }
        }

        IEnumerable<D.IServiceInfo> D.IPluginInfo.Services
        {
            get { foreach( ServiceInfo s in _services ) yield return s; }
        }

        bool D.IPluginInfo.HasError { get { return _error != null; } }

        string D.IPluginInfo.PluginFullName { get { return _pluginType.FullName; } }

        string D.IPluginInfo.RequireContext { get { return FindWritableProperty( typeof( IContext ) ); } }

        string D.IPluginInfo.RequireConfiguration { get { return FindWritableProperty( typeof( IPluginConfigAccessor ) ); } }

        bool D.IPluginInfo.RegisterOnConfigurationChanged
        {
            get
            {
                MethodInfo m = _pluginType.GetMethod( "OnConfigurationChanged" );
                // Only the method name and the parameter count are checked, not the parameter's
                // type.
                return m != null && m.GetParameters().Length == 1;
            }
        }

        string[] D.IPluginEditorInfo.EditableObjectTypes
        {
            get
            {
                var names = new List<string>();
                ConfigTypeDescriptor types = EditorInfo != null ? EditorInfo.AvailableTypes : ConfigTypeDescriptor.None;
                foreach( ConfigTypeDescriptor t in Enum.GetValues( typeof( ConfigTypeDescriptor ) ) )
                {
                    // None is skipped because masking with zero always equals zero. For example,
                    // Keyboard|Key (40) yields "Keyboard" and "Key".
                    if( t != ConfigTypeDescriptor.None && ( types & t ) == t ) names.Add( t.ToString() );
                }
                return names.ToArray();
            }
        }

        bool D.IPluginEditorInfo.EditedConfiguration
        {
            get
            {
                PropertyInfo p = _pluginType.GetProperty( "EditedConfiguration" );
                // A public property with this name must exist and be writable; its type is not
                // checked.
                return p != null && p.CanWrite;
            }
        }

        #endregion
    }
}
