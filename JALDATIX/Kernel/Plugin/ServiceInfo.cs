/*
 * Pairs a service type with the assembly it was found in and gathers, through AddImplementation,
 * the discovered plugins that implement it. The names it reports are read from the Type.
 */
using System;
using System.Collections.Generic;
using D = JALDATIX.Plugin.Discoverer;

namespace JALDATIX.Kernel.Plugin
{
    /// <summary>
    /// A service interface found in an assembly, with the discovered plugins that implement it.
    /// </summary>
    internal class ServiceInfo : IServiceInfo, D.IServiceInfo
    {
        readonly PRIVOLIAPluginAssemblyInfo _assembly;
        readonly Type _service;
        readonly List<D.IPluginInfo> _implementations;

        public ServiceInfo( PRIVOLIAPluginAssemblyInfo assembly, Type service )
        {
            _assembly = assembly;
            _service = service;
            _implementations = new List<D.IPluginInfo>();
        }

        public Type Service
        {
            get { return _service; }
        }

        public string AssemblyQualifiedName
        {
            get { return _service.AssemblyQualifiedName; }
        }

        public string ServiceFullName
        {
            get { return _service.FullName; }
        }

        public IAssemblyInfo AssemblyInfo
        {
            get { return _assembly; }
        }

        /// <summary>
        /// Hands out the internal list itself, so a caller sees implementations added after it got
        /// the property. Adding while someone enumerates the list makes List throw.
        /// </summary>
        public IEnumerable<D.IPluginInfo> Implementations
        {
            get { return _implementations; }
        }

        internal void AddImplementation( PluginDiscoveredInfo p )
        {
            _implementations.Add( p );
        }
    }
}
