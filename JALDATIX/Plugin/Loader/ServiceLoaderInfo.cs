/*
 * Loader record for one service: its discovery info, assembly, a lazily loaded type, the plugins
 * that implement it and a chosen implementation. EnsureTypeLoaded follows the same load-once,
 * record-error pattern as the plugin record. The implementations view changes form as
 * AddImplementation and RemoveImplementation change its count. It is the shared empty list at
 * zero, a single-item list at one, and a view over a backing list beyond that.
 */
using System;
using System.Collections.Generic;
using CK.Core;
using JALDATIX.Plugin.Discoverer;
using System.Diagnostics;

namespace JALDATIX.Plugin.Loader
{
    class ServiceLoaderInfo : LoaderInfo, IServiceLoaderInfo
    {
        IServiceInfo _info;
        IAssemblyLoaderInfo _assemblyInfo;
        IList<IPluginLoaderInfo> _implementationsCollection;
        IReadOnlyList<IPluginLoaderInfo> _implementations;
        /// <summary>
        /// Assigned from outside through Implementation; nothing here derives it from the
        /// implementations list.
        /// </summary>
        IPluginLoaderInfo _bestImpl;
        Type _type;

        public ServiceLoaderInfo( IServiceInfo info, IAssemblyLoaderInfo assemblyInfo )
            : base( info )
        {
            _info = info;
            _assemblyInfo = assemblyInfo;
            _implementations = ReadOnlyListEmpty<IPluginLoaderInfo>.Empty;
        }

        #region IServiceLoaderInfo Members

        public IServiceInfo Info
        {
            get { return _info; }
        }

        public IAssemblyLoaderInfo AssemblyInfo
        {
            get { return _assemblyInfo; }
        }

        public IReadOnlyList<IPluginLoaderInfo> Implementations
        {
            get { return _implementations; }
        }

        public IPluginLoaderInfo Implementation
        {
            get { return _bestImpl; }
            set { _bestImpl = value; }
        }

        public Type Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Retries while _type is null; a missing type name throws inside the try and lands in
        /// ErrorMessage.
        /// </summary>
        public bool EnsureTypeLoaded()
        {
            if( _type == null )
            {
                try
                {
                    if( AssemblyInfo.EnsureAssemblyLoaded() )
                    {
                        _type = AssemblyInfo.LoadedAssembly.GetType( Info.ServiceFullName, throwOnError: true );
                        ErrorMessage = null;
                    }
                    else
                    {
                        ErrorMessage = ResourceStrings.ErrorPluginDueToAssembly;
                    }
                }
                catch( Exception ex )
                {
                    ErrorMessage = ex.Message;
                }
            }
            CheckInvariant();
            return _type != null;
        }

        [Conditional("DEBUG")]
        private void CheckInvariant()
        {
            Debug.Assert( (ErrorMessage == null && _type != null) || (ErrorMessage != null && _type == null) );
        }

        #endregion

        #region Modifiers

        internal void AddImplementation( IPluginLoaderInfo info )
        {
            // Emptiness is tested by reference against the shared Empty instance, which the
            // constructor and RemoveImplementation assign.
            if( _implementations == ReadOnlyListEmpty<IPluginLoaderInfo>.Empty )
            {
                _implementations = new ReadOnlyListMono<IPluginLoaderInfo>( info );
                return;
            }
            // The backing list is created only when a second implementation arrives.
            if( _implementationsCollection == null ) _implementationsCollection = new List<IPluginLoaderInfo>();
            // Moving from one item to two: the backing list may still hold items from an earlier
            // time, so it is cleared and seeded with the current single item, read first since
            // the view may be over that list.
            if( _implementations.Count == 1 )
            {
                IPluginLoaderInfo single = _implementations[0];
                _implementationsCollection.Clear();
                _implementationsCollection.Add( single );
            }
            // Example: with [P] and adding Q, the list is cleared, seeded with P, then gets Q,
            // giving [P, Q].
            _implementationsCollection.Add( info );
            _implementations = new ReadOnlyListOnIList<IPluginLoaderInfo>( _implementationsCollection );
        }

        /// <summary>
        /// With one item it empties the view only when that item matches, otherwise nothing
        /// changes. With two or more it removes from the backing list and rebuilds the view, so
        /// removing from [P, Q] leaves a list-backed view of one item that a later
        /// AddImplementation reseeds. With zero items it does nothing.
        /// </summary>
        internal void RemoveImplementation( IPluginLoaderInfo info )
        {
            if( _implementations.Count == 1 )
            {
                if( _implementations[0] == info ) _implementations = ReadOnlyListEmpty<IPluginLoaderInfo>.Empty;
                return;
            }
            if( _implementations.Count > 0 )
            {
                _implementationsCollection.Remove( info );
                _implementations = new ReadOnlyListOnIList<IPluginLoaderInfo>( _implementationsCollection );
            }
        }

        #endregion
    }
}
