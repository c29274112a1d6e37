/*
 * Holds the loader's view of one plugin: its discovery info, assembly, the services it implements,
 * the service references it holds and computed dependency lists. EnsureTypeLoaded loads the
 * plugin's type lazily and records an error message when it fails. A recompute pass calls
 * BeforeRecomputeRunnables, then ComputeRunningRequired, then ComputeRunningOptional, and each
 * walks service references depth first. A walk reuses the stored list of a plugin whose list is
 * already computed. The interface members return read-only adapters, while internal properties and
 * Add methods give the loader the backing lists to fill.
 */
using System;
using System.Collections.Generic;
using JALDATIX.Plugin.Discoverer;
using System.Diagnostics;
using System.Linq;
using CK.Core;

namespace JALDATIX.Plugin.Loader
{
    class PluginLoaderInfo : LoaderInfo, IPluginLoaderInfo
    {
        IPluginInfo _info;
        /// <summary>
        /// Set only by the public constructor and left null by the protected one.
        /// </summary>
        IPluginEditorLoaderInfo _editorInfo;
        IAssemblyLoaderInfo _assemblyInfo;

        IList<ServiceLoaderInfo> _servicesCollection;
        /// <summary>
        /// The adapter is built once in the constructor and never rebuilt; AddService only adds to
        /// the backing list.
        /// </summary>
        IReadOnlyList<IServiceLoaderInfo> _services;

        Type _type;

        bool _optionalComputed;
        IReadOnlyList<IPluginLoaderInfo> _runningOptional;
        List<PluginLoaderInfo> _runningOptionalCollection;

        bool _requiredComputed;
        IReadOnlyList<IPluginLoaderInfo> _runningRequired;
        List<PluginLoaderInfo> _runningRequiredCollection;

        IReadOnlyList<IServiceReferenceLoaderInfo> _serviceReferences;
        IList<ServiceReferenceLoaderInfo> _servicesRefCollection;

        /// <summary>
        /// Stays null until SetStopRequired is called, so StoppedRequired returns null before then.
        /// </summary>
        IReadOnlyList<IPluginLoaderInfo> _stoppedRequired;

        /// <summary>
        /// Starts true in both constructors and is reset to true by BeforeRecomputeRunnables; only
        /// the setter turns it off.
        /// </summary>
        bool _isRunnable;

        #region Construction

        /// <summary>
        /// Used by derived classes, which must set AssemblyInfo themselves since it is left null
        /// here along with the editor info.
        /// </summary>
        protected PluginLoaderInfo( IPluginInfo info )
            : base( info )
        {
            _info = info;
            _servicesCollection = new List<ServiceLoaderInfo>();
            _services = new ReadOnlyListAdapter<IServiceLoaderInfo, ServiceLoaderInfo>( _servicesCollection );

            _servicesRefCollection = new List<ServiceReferenceLoaderInfo>();
            _serviceReferences = new ReadOnlyListAdapter<IServiceReferenceLoaderInfo, ServiceReferenceLoaderInfo>( _servicesRefCollection );

            _runningRequiredCollection = new List<PluginLoaderInfo>();
            _runningRequired = new ReadOnlyListAdapter<IPluginLoaderInfo, PluginLoaderInfo>( _runningRequiredCollection );

            _runningOptionalCollection = new List<PluginLoaderInfo>();
            _runningOptional = new ReadOnlyListAdapter<IPluginLoaderInfo, PluginLoaderInfo>( _runningOptionalCollection );
            _isRunnable = true;
        }

        public PluginLoaderInfo( IPluginInfo info, IPluginEditorLoaderInfo editorInfo, IAssemblyLoaderInfo assemblyInfo )
            : base( info )
        {
            _info = info;
            _editorInfo = editorInfo;
            _assemblyInfo = assemblyInfo;
            _servicesCollection = new List<ServiceLoaderInfo>();
            _services = new ReadOnlyListAdapter<IServiceLoaderInfo, ServiceLoaderInfo>( _servicesCollection );

            _servicesRefCollection = new List<ServiceReferenceLoaderInfo>();
            _serviceReferences = new ReadOnlyListAdapter<IServiceReferenceLoaderInfo, ServiceReferenceLoaderInfo>( _servicesRefCollection );

            _runningRequiredCollection = new List<PluginLoaderInfo>();
            _runningRequired = new ReadOnlyListAdapter<IPluginLoaderInfo, PluginLoaderInfo>( _runningRequiredCollection );

            _runningOptionalCollection = new List<PluginLoaderInfo>();
            _runningOptional = new ReadOnlyListAdapter<IPluginLoaderInfo, PluginLoaderInfo>( _runningOptionalCollection );
            _isRunnable = true;
        }

        #endregion

        #region IPluginLoaderInfo Members

        public IPluginInfo Info
        {
            get { return _info; }
        }

        public IPluginEditorLoaderInfo AsEditorInfo
        {
            // Non-null only when the runtime instance also implements IPluginEditorLoaderInfo, as
            // PluginEditorLoaderInfo does.
            get { return this as IPluginEditorLoaderInfo; }
        }

        public IAssemblyLoaderInfo AssemblyInfo
        {
            get { return _assemblyInfo; }
            set { _assemblyInfo = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="IsRunnable"/>.
        /// </summary>
        public bool IsRunnable
        {
            get { return _isRunnable; }
            set { _isRunnable = value; }
        }

        internal IList<ServiceReferenceLoaderInfo> ServiceReferences
        {
            get { return _servicesRefCollection; }
        }

        internal IList<ServiceLoaderInfo> Services
        {
            get { return _servicesCollection; }
        }

        public Type Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Loads the type only while _type is null, so after a success later calls just check the
        /// invariant. A failed attempt leaves _type null and the next call tries again. Because
        /// GetType is called with throwOnError true, a missing type raises an exception, which is
        /// caught and stored in ErrorMessage like any other load failure.
        /// </summary>
        public bool EnsureTypeLoaded()
        {
            if( _type == null )
            {
                try
                {
                    if( AssemblyInfo.EnsureAssemblyLoaded() )
                    {
                        _type = AssemblyInfo.LoadedAssembly.GetType( Info.PluginFullName, throwOnError: true );
                        Debug.Assert( _type != null );

                        ErrorMessage = null;
                    }
                    else
                    {
                        // The assembly could not be loaded, so no type lookup is tried and the
                        // assembly failure message is stored instead.
                        ErrorMessage = ResourceStrings.ErrorPluginDueToAssembly;
                    }
                }
                catch( Exception ex )
                {
                    ErrorMessage = ex.Message;
                }
            }
            // After any attempt exactly one of ErrorMessage and _type must be null.
            CheckInvariant();
            return _type != null;
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method from non-DEBUG builds, so the
        /// check costs nothing there.
        /// </summary>
        [Conditional("DEBUG")]
        private void CheckInvariant()
        {
            Debug.Assert( (ErrorMessage == null && _type != null) || (ErrorMessage != null && _type == null) );
        }

        #region Specialized IPluginLoaderInfo Members

        IReadOnlyList<IServiceReferenceLoaderInfo> IPluginLoaderInfo.ServiceReferences
        {
            get { return _serviceReferences; }
        }

        IReadOnlyList<IServiceLoaderInfo> IPluginLoaderInfo.Services
        {
            get { return _services; }
        }

        IReadOnlyList<IPluginLoaderInfo> IPluginLoaderInfo.RunningRequired
        {
            get { return _runningRequired; }
        }

        public IReadOnlyList<IPluginLoaderInfo> RunningRequired
        {
            get { return _runningRequired; }
        }

        IReadOnlyList<IPluginLoaderInfo> IPluginLoaderInfo.RunningOptional
        {
            get { return _runningOptional; }
        }

        IReadOnlyList<IPluginLoaderInfo> IPluginLoaderInfo.StoppedRequired
        {
            get { return _stoppedRequired; }
        }

        #endregion

        #endregion

        #region Modifiers

        internal void AddService( ServiceLoaderInfo service )
        {
            _servicesCollection.Add( service );
        }

        internal void AddServiceRef( ServiceReferenceLoaderInfo service )
        {
            _servicesRefCollection.Add( service );
        }

        /// <summary>
        /// Clears the computed flags so that the Expand methods walk this plugin again instead of
        /// reusing its old lists, and makes it runnable until the recompute says otherwise.
        /// </summary>
        internal void BeforeRecomputeRunnables()
        {
            _isRunnable = true;
            _runningRequiredCollection.Clear();
            _requiredComputed = false;

            _runningOptionalCollection.Clear();
            _optionalComputed = false;
        }

        /// <summary>
        /// Resolves service reference's real type. 
        /// Returns true if all references were successfully resolved, false otherwise.
        /// </summary>
        /// <returns>true if all service references were successfully resolved.</returns>
        internal bool ResolveReferences()
        {
            // Returns false at once when the assembly is not loaded, without touching any
            // reference. Otherwise it visits every reference even after a failure, so each
            // referenced service gets its type load tried. A reference whose service is not a
            // ServiceLoaderInfo reads as null and counts as unresolved. An empty reference list
            // with a loaded assembly gives true.
            bool allResolved = true;
            if( AssemblyInfo.LoadedAssembly != null )
            {
                foreach( var r in _servicesRefCollection )
                {
                    if( r.Reference == null || !r.Reference.EnsureTypeLoaded() ) allResolved = false;
                }
                return allResolved;
            }
            return false;
        }

        /// <summary>
        /// Expects an empty list, as after construction or BeforeRecomputeRunnables; otherwise
        /// RemoveAt(0) would drop an old entry instead of this plugin.
        /// </summary>
        internal void ComputeRunningRequired( PluginLoader pluginLoader )
        {
            _requiredComputed = true;

            // This plugin is seeded first so the Contains check in the walk treats it as visited,
            // and a cycle back to it stops there. It is removed again afterwards.
            _runningRequiredCollection.Add( this );
            ExpandMustRun( pluginLoader, this, _runningRequiredCollection );
            _runningRequiredCollection.RemoveAt( 0 );

            Debug.Assert( _runningRequiredCollection.IndexOf( this ) < 0, "RunningRequired must not contain the plugin itself." );

            // The walk appends a plugin before its dependencies, so reversing puts the deepest
            // first. Example: A requires B and B requires C; the walk gives [A, B, C], removing A
            // leaves [B, C], and reversing gives [C, B].
            _runningRequiredCollection.Reverse();
        }

        /// <summary>
        /// Appends, depth first, the implementation of every referenced service whose requirement
        /// is exactly Running. The Contains check stops both duplicates and cycles.
        /// </summary>
        private void ExpandMustRun( PluginLoader pluginLoader, PluginLoaderInfo info, List<PluginLoaderInfo> mustRun )
        {
            foreach( ServiceReferenceLoaderInfo r in info.ServiceReferences )
            {
                // Equality, not a flag test, so a requirement combining Running with other flags
                // is not followed here.
                if( r.Info.Requirements == PluginRequirements.Running )
                {
                    PluginLoaderInfo impl = r.Reference.Implementation as PluginLoaderInfo;
                    if( !mustRun.Contains( impl ) )
                    {
                        mustRun.Add( impl );
                        // A plugin whose list is already computed adds that list, deepest last as
                        // the walk would, instead of being walked again.
                        if( impl._requiredComputed )
                        {
                            // Example: a stored list [C, B] is read back as B then C, and any
                            // already present is skipped.
                            foreach( PluginLoaderInfo p in impl._runningRequired.Reverse() )
                            {
                                if( mustRun.IndexOf( p ) < 0 ) mustRun.Add( p );
                            }
                        }
                        else
                        {
                            ExpandMustRun( pluginLoader, impl, mustRun );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same seed, walk, remove and reverse steps as the required list, but it follows TryStart
        /// references instead.
        /// </summary>
        internal void ComputeRunningOptional( PluginLoader pluginLoader )
        {
            Debug.Assert( _requiredComputed, "ComputeRunningRequired must have been called before." );

            _runningOptionalCollection.Add( this );
            ExpandTryStart( pluginLoader, this, _runningOptionalCollection );
            _runningOptionalCollection.RemoveAt( 0 );

            Debug.Assert( _runningOptionalCollection.IndexOf( this ) < 0, "RunningOptional must not contain the plugin itself." );

            _runningOptionalCollection.Reverse();
        }

        private void ExpandTryStart( PluginLoader pluginLoader, PluginLoaderInfo info, List<PluginLoaderInfo> optional )
        {
            foreach( ServiceReferenceLoaderInfo r in info.ServiceReferences )
            {
                // A flag test, so any requirement that includes TryStart qualifies. The referenced
                // service must also be in the loader's ServicesAvailables, so unavailable services
                // are not followed.
                if( 0 != (r.Info.Requirements & PluginRequirements.TryStart) && pluginLoader.ServicesAvailables.Contains( r.Reference ) )
                {

                    PluginLoaderInfo impl = r.Reference.Implementation as PluginLoaderInfo;

                    if( !optional.Contains( impl ) )
                    {
                        optional.Add( impl );
                        if( impl._optionalComputed )
                        {
                            // Unlike the required walk, the stored list is copied in its stored
                            // order without reversing.
                            foreach( PluginLoaderInfo p in impl._runningOptionalCollection )
                            {
                                if( optional.IndexOf( p ) < 0 ) optional.Add( p );
                            }
                        }
                        else
                        {
                            ExpandTryStart( pluginLoader, impl, optional );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ToArray copies the caller's list, so later changes to that list do not reach
        /// StoppedRequired.
        /// </summary>
        internal void SetStopRequired( List<IPluginLoaderInfo> list )
        {
            _stoppedRequired = new ReadOnlyListOnIList<IPluginLoaderInfo>( list.ToArray() );
        }
        #endregion
    }
}
