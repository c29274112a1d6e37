/*
 * Loader record for a plugin editor. It keeps the editor's discovery info and the plugin it edits,
 * and sets its assembly through the inherited property. It also re-types the inherited accessors
 * so callers get editor types.
 */
using JALDATIX.Plugin.Discoverer;
using CK.Core;

namespace JALDATIX.Plugin.Loader
{
    class PluginEditorLoaderInfo : PluginLoaderInfo, IPluginEditorLoaderInfo
    {
        IPluginLoaderInfo _editorOf;
        IPluginEditorInfo _info;

        public PluginEditorLoaderInfo( IPluginEditorInfo info, IPluginLoaderInfo editorOf, IAssemblyLoaderInfo assembly )
            : base( info )
        {
            _info = info;
            _editorOf = editorOf;
            // The protected base constructor leaves the assembly unset, so it is assigned here
            // after construction.
            AssemblyInfo = assembly;
        }

        #region IPluginEditorLoaderInfo and IRunnablePluginLoaderInfo Members

        IPluginLoaderInfo IPluginEditorLoaderInfo.EditorOf
        {
            get { return _editorOf; }
        }

        public PluginLoaderInfo EditorOf
        {
            // Null when the edited plugin is an IPluginLoaderInfo that is not a PluginLoaderInfo.
            get { return _editorOf as PluginLoaderInfo; }
        }

        public new IPluginEditorInfo Info
        {
            get { return _info; }
        }

        #endregion

    }
}
