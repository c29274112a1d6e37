/*
 * Reads plugin and service descriptions out of a loaded assembly through reflection, then works
 * out for each plugin which other plugins must or may be started with it. ReadAllFrom builds one
 * PluginDiscoveredInfo per attributed plugin type. Each one collects the service interfaces the
 * type implements, its properties marked with ServiceAttribute, and a localized name, description
 * and icon from embedded resources. ResolveReferences later reads the type of each referenced
 * property. BeforeRecomputeRunnables clears the computed lists, and ComputeRunningRequired must
 * run before ComputeRunningOptional, because the optional walk reads _runningRequired to leave out
 * plugins that are already required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CK.Core;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Resources;
using System.Drawing;

namespace JALDATIX.Kernel.Plugin
{
    /// <summary>
    /// Holds information extracted from <see cref="ICVKPlugin"/> specialization 
    /// discovered in an assembly.
    /// </summary>
    internal partial class PluginDiscoveredInfo : IPluginInfoExtended
    {
        readonly PRIVOLIAPluginAssemblyInfo _assembly;
        readonly internal IPluginInfo Info;
        /// <summary>
        /// Set only when the plugin attribute is the editor-info subtype; otherwise it stays null.
        /// </summary>
        readonly internal IPluginEditorInfo EditorInfo;
        /// <summary>
        /// Non-null only for a type whose attribute reading or construction threw; such an entry
        /// has no Info.
        /// </summary>
        string _error;
        Type _pluginType;
        IReadOnlyList<IServiceReferenceInfo> _serviceReferences;
        /// <summary>
        /// Null until the first ResolveReferences call; after that it is an empty list on success
        /// or the list of messages.
        /// </summary>
        IReadOnlyList<string> _serviceReferencesError;
        IReadOnlyList<IServiceInfo> _services;

        IReadOnlyList<IPluginInfoExtended> _runningRequired;
        IReadOnlyList<IPluginInfoExtended> _runningOptional;
        /// <summary>
        /// Set from outside through SetStopRequired, unlike the two running lists, which this class
        /// computes.
        /// </summary>
        IReadOnlyList<IPluginInfoExtended> _stoppedRequired;

        /// <summary>
        /// Exported types that implement ICVKPlugin but carry no PRIVOLIAPluginInfoAttribute are skipped
        /// without error; service interfaces are gathered separately. Empty results use the shared
        /// empty lists.
        /// </summary>
        internal static void ReadAllFrom( PRIVOLIAPluginAssemblyInfo owner, Assembly a, out IReadOnlyList<IPluginInfoExtended> plugins, out IReadOnlyList<IServiceInfo> services )
        {
            var plugs = new List<IPluginInfoExtended>();
            var servs = new List<IServiceInfo>();
            foreach( var t in a.GetExportedTypes() )
            {
                // The plugin test comes first, so a type that is both a plugin and a service
                // interface is recorded only as a plugin.
                if( typeof( ICVKPlugin ).IsAssignableFrom( t ) )
                {
                    PluginDiscoveredInfo discInfo = null;
                    try
                    {
                        // Inherited attributes are not considered, so a subclass of an attributed
                        // plugin is skipped unless it carries the attribute itself.
                        object[] infos = t.GetCustomAttributes( typeof( PRIVOLIAPluginInfoAttribute ), false );
                        if( infos.Length > 0 )
                        {
                            discInfo = new PluginDiscoveredInfo( owner, t, (PRIVOLIAPluginInfoAttribute)infos[0] );
                        }
                    }
                    catch( Exception ex )
                    {
                        // A failure anywhere in reading or constructing still records the type, as
                        // an entry carrying the exception message.
                        discInfo = new PluginDiscoveredInfo( owner, t, ex.Message );
                    }
                    if( discInfo != null ) plugs.Add( discInfo );
                }
                else if( t.IsInterface && typeof( ICKService ).IsAssignableFrom( t ) )
                {
                    servs.Add( new ServiceInfo( owner, t ) );
                }
            }
            // Arrays are copied into read-only wrappers, so later changes to the working lists
            // cannot leak out.
            plugins = plugs.Count > 0 ? new ReadOnlyListOnIList<IPluginInfoExtended>( plugs.ToArray() ) : ReadOnlyListEmpty<IPluginInfoExtended>.Empty; 
            services = servs.Count > 0 ? new ReadOnlyListOnIList<IServiceInfo>( servs.ToArray() ) : ReadOnlyListEmpty<IServiceInfo>.Empty; 
        }

        PluginDiscoveredInfo( PRIVOLIAPluginAssemblyInfo a, Type t, PRIVOLIAPluginInfoAttribute info )
        {
            _assembly = a;
            PRIVOLIAPluginEditorInfoAttribute attr = info as PRIVOLIAPluginEditorInfoAttribute;
            if( attr != null ) EditorInfo = attr.EditorInfo;
            // ReadResources below overwrites PublicName, Description and Icon on this Info, cast
            // to PRIVOLIAPluginInfo.
            Info = info.Info.Clone();
            _pluginType = t;
            _services = ReadServices( t );
            _serviceReferences = ReadServiceReferenceInfo( t );
            ReadResources( t, (PRIVOLIAPluginInfo)Info );
        }

        PluginDiscoveredInfo( PRIVOLIAPluginAssemblyInfo a, Type t, string error )
        {
            _assembly = a;
            _pluginType = t;
            _services = ReadOnlyListEmpty<IServiceInfo>.Empty;
            _serviceReferences = ReadOnlyListEmpty<IServiceReferenceInfo>.Empty;
            _error = error;
        }

        IReadOnlyList<IServiceInfo> ReadServices( Type t )
        {
            var list = new List<ServiceInfo>();
            foreach( var i in t.GetInterfaces() )
            {
                // ICKService itself is excluded; only interfaces derived from it count as services
                // offered by the plugin.
                if( typeof( ICKService ) != i && typeof( ICKService ).IsAssignableFrom( i ) )
                {
                    list.Add( new ServiceInfo( _assembly, i ) );
                }
            }
            return new ReadOnlyListOnIList<IServiceInfo>( list.ToArray() );
        }

        public class ServiceReferenceInfo : JALDATIX.Plugin.Discoverer.IServiceReferenceInfo
        {
            public readonly PluginDiscoveredInfo Owner;
            /// <summary>
            /// Filled in by discovery code elsewhere; it stays null until then.
            /// </summary>
            internal ServiceInfo _reference;

            JALDATIX.Plugin.Discoverer.IPluginInfo JALDATIX.Plugin.Discoverer.IServiceReferenceInfo.Owner
            {
                get { return Owner; }
            }

            /// <summary>
            /// The service of the property's type, set by the discoverer.
            /// </summary>
            JALDATIX.Plugin.Discoverer.IServiceInfo JALDATIX.Plugin.Discoverer.IServiceReferenceInfo.Reference
            {
                get { return _reference; }
            }

            PropertyInfo _property;
            Type _refType;
            PluginRequirements _requirements;
            string _error;

            /// <summary>
            /// Gets the property name.
            /// </summary>
            public string PropertyName
            {
                get { return _property.Name; }
            }

            /// <summary>
            /// Gets the service specialization type exposed by the property.
            /// </summary>
            public Type ResolvedType
            {
                get { return _refType; }
            }

            public string ResolveTypeError
            {
                get { return _error; }
            }

            public PluginRequirements Requirements
            {
                get { return _requirements; }
            }

            /// <summary>
            /// Only the requirement flags are taken now; the property type is read later by
            /// AttemptResolveType.
            /// </summary>
            internal ServiceReferenceInfo( PluginDiscoveredInfo owner, PropertyInfo p, ServiceAttribute attr )
            {
                Owner = owner;
                _property = p;
                _requirements = attr.Requires;
            }

            /// <summary>
            /// Lazily initializes the resolved type.
            /// </summary>
            internal bool AttemptResolveType()
            {
                // A successful read is kept and never repeated, while a failure leaves _refType
                // null so a later call tries again.
                if( _refType == null )
                {
                    try
                    {
                        _refType = _property.PropertyType;
                        _error = null;
                    }
                    catch( Exception e )
                    {
                        _error = e.Message;
                        return false;
                    }
                }
                return true;
            }
        }

        IReadOnlyList<IServiceReferenceInfo> ReadServiceReferenceInfo( Type t )
        {
            var refs = new List<IServiceReferenceInfo>();
            foreach( var p in t.GetProperties() )
            {
                // Unlike the plugin attribute, inherited ServiceAttribute instances count here,
                // and only the first one found is used.
                object[] attrs = p.GetCustomAttributes( typeof( ServiceAttribute ), true );
                if( attrs.Length > 0 )
                {
                    refs.Add( new ServiceReferenceInfo( this, p, (ServiceAttribute)attrs[0] ) );
                }
            }
            return new ReadOnlyListOnIList<IServiceReferenceInfo>( refs.ToArray() );
        }

        internal void ReadResources( Type t, PRIVOLIAPluginInfo pInfo )
        {
            try
            {
                ResourceManager rm = null;
                string rmName = string.Empty;
                string imgName = string.Empty;
                // For a type named FooPlugin, a resource named "X.FooPlugin.resources" matches,
                // and NameClean turns it into "X.FooPlugin", the base name that ResourceManager
                // expects.
                Regex plugRe = new Regex( string.Format( ".*[/.]({0})[/.](resources)", t.Name ) );
                Regex plugImg = new Regex( string.Format( ".*[/.]({0})[/.](ico)", t.Name ) );
                Regex NameClean = new Regex( @"[/.](resources)" );

                foreach( string s in t.Assembly.GetManifestResourceNames() )
                {
                    // If several resources match, the last one listed wins, and a name matching
                    // both patterns counts as a resources file.
                    if( plugRe.IsMatch( s ) ) rmName = NameClean.Replace( s, "" );
                    else if( plugImg.IsMatch( s ) ) imgName = s;
                }

                string val;
                if( rmName != string.Empty )
                {
                    rm = new ResourceManager( rmName, t.Assembly );
                    // The "PublicName" key is tried first; failing that, the attribute's current
                    // text is itself used as a lookup key, so a resource entry can translate it.
                    if( (val = rm.GetString( "PublicName" )) != null ) pInfo.PublicName = val;
                    else if( (val = rm.GetString( pInfo.PublicName )) != null ) pInfo.PublicName = val;
                    if( (val = rm.GetString( "Description" )) != null ) pInfo.Description = val;
                    else if( (val = rm.GetString( pInfo.Description )) != null ) pInfo.Description = val;

                    // The icon from the resource set takes priority; the embedded ".ico" file
                    // below is used only when this left Icon null.
                    pInfo.Icon = (Icon)(rm.GetObject( @"Icon" ));
                }
                if( (pInfo.Icon == default( Icon )) && imgName != string.Empty )
                {
                    // Any exception here or above is swallowed, so whatever was already assigned
                    // to pInfo stays as it is.
                    using( System.IO.Stream icon = t.Assembly.GetManifestResourceStream( imgName ) ) pInfo.Icon = new Icon( icon );
                }
            }
            catch( Exception )
            {
            }
        }

        internal bool ResolveReferences()
        {
            bool allResolved = true;
            // Runs on the first call or when the previous pass failed; once a pass succeeds, the
            // list is empty and later calls return true without doing any work.
            if( _serviceReferencesError == null || _serviceReferencesError.Count > 0 )
            {
                List<string> errors = null;
                foreach( ServiceReferenceInfo r in _serviceReferences )
                {
                    if( !r.AttemptResolveType() )
                    {
                        if( errors == null ) errors = new List<string>();
                        errors.Add( r.ResolveTypeError );
                        allResolved = false;
                    }
                }
                // The empty shared list is what marks a fully resolved plugin; see the check at
                // the top.
                _serviceReferencesError = errors != null && errors.Count > 0
                                            ? new ReadOnlyListOnIList<string>( errors.ToArray() )
                                            : ReadOnlyListEmpty<string>.Empty;
            }
            return allResolved;
        }

        internal void BeforeRecomputeRunnables()
        {
            // Nulling these marks them as not computed, which the expansion methods rely on to
            // decide between reusing a list and recursing.
            _runningRequired = null;
            _runningOptional = null;
            _stoppedRequired = null;
        }

        internal void ComputeRunningRequired( PluginInfoLayer manager )
        {
            List<IPluginInfoExtended> running = new List<IPluginInfoExtended>();
            // Placing this plugin in the list first stops a dependency cycle back to it; it is
            // then removed again.
            running.Add( this );
            ExpandMustRun( manager, this, running );
            running.RemoveAt( 0 );
            // The walk adds direct dependencies before their own dependencies; reversing puts the
            // deepest ones first. For A needing B and B needing C, the list [A,B,C] becomes [C,B].
            running.Reverse();
            _runningRequired = new ReadOnlyListOnIList<IPluginInfoExtended>( running.ToArray() );
        }

        void ExpandMustRun( PluginInfoLayer manager, IPluginInfoExtended p, List<IPluginInfoExtended> list )
        {
            foreach( ServiceReferenceInfo r in p.ServiceReferences )
            {
                // This is an exact match, so only references whose requirements are exactly this
                // pair of flags count as must-run dependencies.
                if( r.Requirements == (PluginRequirements.RunningRequiredSuccess | PluginRequirements.StartDependency) )
                {
                    PluginDiscoveredInfo refPlugin = manager.GetServiceImplementation( r.ResolvedType );
                    if( list.IndexOf( refPlugin ) < 0 )
                    {
                        list.Add( refPlugin );
                        // Reuses a plugin's already computed list, deepest last as the walk would,
                        // instead of recursing again.
                        if( refPlugin._runningRequired != null )
                        {
                            // The stored list is deepest-first, so reversing it restores the walk
                            // order before the final reverse in ComputeRunningRequired.
                            foreach( var i in refPlugin._runningRequired.Reverse() ) if( list.IndexOf( i ) < 0 ) list.Add( i );
                        }
                        else ExpandMustRun( manager, refPlugin, list );
                    }
                }
            }
        }

        internal void ComputeRunningOptional( PluginInfoLayer manager )
        {
            List<IPluginInfoExtended> optional = new List<IPluginInfoExtended>();
            optional.Add( this );
            ExpandTryStart( manager, this, optional );
            optional.RemoveAt( 0 );
            optional.Reverse();
            _runningOptional = new ReadOnlyListOnIList<IPluginInfoExtended>( optional.ToArray() );
        }

        /// <summary>
        /// Walks references that have the OptionalTryStart flag set and whose type resolved,
        /// leaving out plugins that are already in the list or in this plugin's required list.
        /// </summary>
        void ExpandTryStart( PluginInfoLayer manager, IPluginInfoExtended p, List<IPluginInfoExtended> list )
        {
            foreach( ServiceReferenceInfo r in p.ServiceReferences )
            {
                if( ((r.Requirements & PluginRequirements.OptionalTryStart) != 0) && r.ResolveTypeError == null )
                {
                    PluginDiscoveredInfo refPlugin = manager.GetServiceImplementation( r.ResolvedType );
                    // _runningRequired here belongs to the plugin whose list is being built, not
                    // to refPlugin, so it must already be computed.
                    if( refPlugin != null && list.IndexOf( refPlugin ) < 0 && _runningRequired.IndexOf( refPlugin ) < 0 )
                    {
                        list.Add( refPlugin );
                        // Reuses a plugin's already computed list, deepest last as the walk would.
                        if( refPlugin._runningOptional != null )
                        {
                            // Items from the stored list are filtered against this plugin's
                            // required list too, since that list can differ from refPlugin's.
                            foreach( var i in refPlugin._runningOptional.Reverse() ) if( list.IndexOf( i ) < 0 && _runningRequired.IndexOf( i ) < 0 ) list.Add( i );
                        }
                        else ExpandTryStart( manager, refPlugin, list );
                    }
                }
            }
        }

        internal void SetStopRequired( List<IPluginInfoExtended> list )
        {
            // The caller's list is copied, so later changes to it do not affect this plugin's
            // StopRequired.
            _stoppedRequired = new ReadOnlyListOnIList<IPluginInfoExtended>( list.ToArray() );
        }

        public Type PluginType { get { return _pluginType; } }

        IPluginInfo IPluginInfoExtended.Info { get { return Info; } }

        IAssemblyInfo IPluginInfoExtended.AssemblyInfo { get { return _assembly; } }

        /// <summary>
        /// Null between BeforeRecomputeRunnables and the next compute call.
        /// </summary>
        IReadOnlyList<IPluginInfoExtended> IPluginInfoExtended.RunningRequired { get { return _runningRequired; } }

        IReadOnlyList<IPluginInfoExtended> IPluginInfoExtended.RunningOptional { get { return _runningOptional; } }

        IReadOnlyList<IPluginInfoExtended> IPluginInfoExtended.StopRequired { get { return _stoppedRequired; } }

        IPluginEditorInfo IPluginInfoExtended.EditorInfo { get { return EditorInfo; } }

        /// <summary>
        /// Gets the service references.
        /// </summary>
        public IReadOnlyList<IServiceReferenceInfo> ServiceReferences
        {
            get { return _serviceReferences; }
        }
        
        /// <summary>
        /// Gets the service references errors.
        /// </summary>
        public IReadOnlyList<string> ServiceReferencesErrors 
        { 
            // Null before the first ResolveReferences call.
            get { return _serviceReferencesError; }
        }

        /// <summary>
        /// Gets the services.
        /// </summary>
        public IReadOnlyList<IServiceInfo> Services
        {
            get { return _services; }
        }

        /// <summary>
        /// Gets null or an error message when the <see cref="Type"/> attribute could no be resolved.
        /// </summary>
        public string TypeResolutionError
        {
            // Set only by the error constructor; it is null for every successfully read plugin.
            get { return _error; }
        }

    }
}
