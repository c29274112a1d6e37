using System;
using System.Collections.Generic;
using System.Reflection;

namespace JALDATIX.Plugin.Loader
{
    /// <summary>
    /// Base of the loader's views: the discovered data it wraps and the last error met while loading it.
    /// </summary>
    abstract class LoaderInfo
    {
        readonly object _discovered;
        string _errorMessage;

        protected LoaderInfo( object discovered )
        {
            _discovered = discovered;
        }

        /// <summary>
        /// Null, or why the assembly or the type could not be loaded.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            internal set { _errorMessage = value; }
        }
    }

    /// <summary>
    /// The loader's view of an assembly: loaded once, shared by its plugins and services.
    /// </summary>
    class AssemblyLoaderInfo : LoaderInfo, IAssemblyLoaderInfo
    {
        readonly IAssemblyInfo _info;
        readonly List<PluginLoaderInfo> _plugins;
        readonly List<ServiceLoaderInfo> _services;
        Assembly _assembly;

        public AssemblyLoaderInfo( IAssemblyInfo info )
            : base( info )
        {
            _info = info;
            _plugins = new List<PluginLoaderInfo>();
            _services = new List<ServiceLoaderInfo>();
        }

        public Assembly LoadedAssembly
        {
            get { return _assembly; }
        }

        /// <summary>
        /// Loads the file once; a file the discoverer could not load keeps its load error.
        /// </summary>
        public bool EnsureAssemblyLoaded()
        {
            if( _assembly == null )
            {
                if( _info.LoadError != null ) ErrorMessage = _info.LoadError;
                else
                {
                    try
                    {
                        _assembly = Assembly.LoadFrom( _info.FileName );
                        ErrorMessage = null;
                    }
                    catch( Exception ex )
                    {
                        ErrorMessage = ex.Message;
                    }
                }
            }
            return _assembly != null;
        }

        internal void AddPlugin( PluginLoaderInfo p )
        {
            _plugins.Add( p );
        }

        internal void AddService( ServiceLoaderInfo s )
        {
            _services.Add( s );
        }
    }
}
