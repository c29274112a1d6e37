using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CK.Core;
using System.IO;

namespace JALDATIX.Kernel.Plugin
{
    /// <summary>
    /// Hold the description of an assembly (see <see cref="ICVKPlugin"/>)
    /// and initialize the list of <see cref="PluginDiscoveredInfo"/> from it.
    /// </summary>
    internal sealed class PRIVOLIAPluginAssemblyInfo : IAssemblyInfo
    {
        readonly string _fileName;
        readonly string _assemblyFullName;
        readonly IReadOnlyList<IPluginInfoExtended> _plugins;
        readonly IReadOnlyList<IServiceInfo> _services;
        readonly string _loadError;

        public string FileName
        {
            get { return _fileName; }
        }

        public string AssemblyFullName
        {
            get { return _assemblyFullName; }
        }

        public string LoadError
        {
            get { return _loadError; }
        }

        public bool HasPluginsOrServices { get { return _plugins.Count > 0 || _services.Count > 0; } }

        public IReadOnlyList<IPluginInfoExtended> Plugins { get { return _plugins; } }

        public IReadOnlyList<IServiceInfo> Services { get { return _services; } }

        PRIVOLIAPluginAssemblyInfo( Assembly a, string fName )
        {
            _fileName = fName;
            _assemblyFullName = a.FullName;
            PluginDiscoveredInfo.ReadAllFrom( this, a, out _plugins, out _services );
            _loadError = null;
        }

        PRIVOLIAPluginAssemblyInfo( string fName, string error )
        {
            _fileName = fName;
            _assemblyFullName = string.Empty;
            _plugins = ReadOnlyListEmpty<IPluginInfoExtended>.Empty;
            _services = ReadOnlyListEmpty<IServiceInfo>.Empty;
            _loadError = error;
        }

        /// <summary>
        /// Attempts to load an assembly file and returns a <see cref="PRIVOLIAPluginAssemblyInfo"/>.
        /// </summary>
        /// <param name="f">File info (must exist).</param>
        /// <returns>A PRIVOLIAPluginAssemblyInfo, with its <see cref="LoadError"/> set on error.</returns>
        internal static PRIVOLIAPluginAssemblyInfo DoProcess( FileInfo f )
        {
            try
            {
                return new PRIVOLIAPluginAssemblyInfo( Assembly.LoadFrom( f.FullName ), f.FullName );
            }
            catch( Exception ex )
            {
                return new PRIVOLIAPluginAssemblyInfo( f.FullName, ex.Message );
            }
        }

        internal void Serialize( BinaryWriter w )
        {
            w.Write( _fileName );
            w.Write( _assemblyFullName );
            // An empty error stands for a successful load: the writer takes no null string.
            w.Write( _loadError ?? string.Empty );
            if( _loadError == null )
            {
                w.Write( _services.Count );
                foreach( IServiceInfo s in _services ) w.Write( s.Service.FullName );
                w.Write( _plugins.Count );
                foreach( PluginDiscoveredInfo p in _plugins ) p.Serialize( w );
            }
        }

    }
}
