/*
 * Abstract base for editor plugins that is driven by a host. The host assigns two proxies, and
 * each setter stores the new value before calling an overridable hook. The string-array
 * CreatePanel turns the type names into flags and then calls the abstract CreatePanel. Context is
 * read through the main proxy, and CanStart always succeeds.
 */
using System.Windows.Forms;
using JALDATIX.Kernel;
using JALDATIX.Kernel.Config;

namespace JALDATIX.Kernel.Plugin
{
    /// <summary>
    /// A plugin indends to manipulate live data
    /// </summary>
    public abstract class PRIVOLIAPluginEditorBase : ICVKPluginEditor, ICVKPlugin
    {
        ICVKLivePluginProxy _proxy;
        ICVKLiveEditedPluginProxy _editedProxy;

        public abstract Panel CreatePanel( ConfigTypeDescriptor type, object o );

        /// <summary>
        /// Turns the type names back into flags.
        /// </summary>
        Panel JALDATIX.Plugin.IPluginEditor.CreatePanel( string[] type, object o )
        {
            // For example, names {"X", "Y"} are joined to "X, Y", and Enum.Parse combines them
            // into one flags value. An unknown name throws ArgumentException.
            return CreatePanel( (ConfigTypeDescriptor)System.Enum.Parse( typeof( ConfigTypeDescriptor ), string.Join( ", ", type ) ), o );
        }

        public ICVKLivePluginProxy Proxy
        {
            get { return _proxy; }
            set 
            { 
                _proxy = value;
                // The hook runs after the field is assigned, so an override sees the new proxy.
                OnProxyChanged(); 
            }
        }

        public ICVKLiveEditedPluginProxy EditedProxy
        {
            get { return _editedProxy; }
            set
            {
                _editedProxy = value;
                OnEditedProxyChanged();
            }
        }

        public JALDATIX.Model.IContext Context
        {
            // Proxy must be set first; reading Context before that throws NullReferenceException.
            get { return _proxy.Context; }
        }

        protected virtual void OnProxyChanged()
        {
        }

        protected virtual void OnEditedProxyChanged()
        {
        }

        /// <summary>
        /// Not virtual, so editors cannot refuse to start.
        /// </summary>
        public bool CanStart( out string message )
        {
            message = null;
            return true;
        }

        public virtual void Start() { }
        public virtual void Stop() { }
    }
}
