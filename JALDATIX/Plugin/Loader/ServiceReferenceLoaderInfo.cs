/*
 * Links one declared service reference to the loader record of the referenced service and to the
 * plugin that owns the reference.
 */
using JALDATIX.Plugin.Discoverer;
using CK.Core;

namespace JALDATIX.Plugin.Loader
{
    class ServiceReferenceLoaderInfo : LoaderInfo, IServiceReferenceLoaderInfo
    {
        IServiceReferenceInfo _info;
        IServiceLoaderInfo _reference;
        IPluginLoaderInfo _owner;

        public ServiceReferenceLoaderInfo( IServiceReferenceInfo info, IServiceLoaderInfo reference, IPluginLoaderInfo owner )
            : base( info )
        {
            _info = info;
            _reference = reference;
            _owner = owner;
        }

        #region IServiceReferenceLoaderInfo Members

        public IServiceReferenceInfo Info
        {
            get { return _info; }
        }

        public ServiceLoaderInfo Reference
        {
            // Null when the referenced service is not a ServiceLoaderInfo. PluginLoaderInfo reads
            // this typed view when it resolves references and walks dependencies.
            get { return _reference as ServiceLoaderInfo; }
        }

        public IPluginLoaderInfo Owner
        {
            get { return _owner; }
        }

        IServiceLoaderInfo IServiceReferenceLoaderInfo.Reference
        {
            get { return _reference; }
        }

        #endregion
    }
}
