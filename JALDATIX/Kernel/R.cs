using System.Resources;

namespace JALDATIX.Kernel
{
    /// <summary>
    /// The kernel's strings, read from the same resources as the loader's ResourceStrings.
    /// </summary>
    internal class R
    {
        static ResourceManager _resourceManager;

        static ResourceManager ResourceManager
        {
            get
            {
                if( _resourceManager == null ) _resourceManager = new ResourceManager( "CK.Plugin.Loader.R", typeof( R ).Assembly );
                return _resourceManager;
            }
        }

        /// <summary>
        /// The message shown when an editor fails to create its panel.
        /// </summary>
        internal static string EditorException
        {
            get { return ResourceManager.GetString( "EditorException" ); }
        }
    }
}
