/*
 * These attributes go on plugin classes and fill a PRIVOLIAPluginInfo, plus a
 * PRIVOLIAPluginEditorInfo for editors, from named arguments. The results are exposed through Info
 * and EditorInfo. String arguments are parsed into Guid and Version values. A null id becomes
 * Guid.Empty, a null description becomes an empty string, and a null version becomes null.
 */
using System;
using System.Linq;
using CK.Core;

namespace JALDATIX.Kernel.Plugin
{
    /// <summary>
    /// Defines an attribute to specify plugin id and other infos
    /// </summary>
    [AttributeUsage( AttributeTargets.Class, AllowMultiple = false, Inherited = false )]
    public class PRIVOLIAPluginInfoAttribute : Attribute
    {
        PRIVOLIAPluginInfo _info;

        public PRIVOLIAPluginInfoAttribute()
        {
            _info = new PRIVOLIAPluginInfo();
            // The parameterless form leaves the id as Guid.Empty until ID or PluginID is set.
            _info.PluginId = new Guid();
        }

        public PRIVOLIAPluginInfoAttribute( string pluginID )
        {
            _info = new PRIVOLIAPluginInfo();
            // The Guid constructor throws FormatException on malformed text, so a bad id fails
            // when the attribute is instantiated.
            _info.PluginId = new Guid( pluginID );
        }

        public IPluginInfo Info
        {
            get { return _info; }
        }

        [Obsolete("Use ID instead")]
        public string PluginID
        {
            get { return _info.PluginId.ToString(); }
            set { _info.PluginId = value != null ? new Guid( value ) : Guid.Empty; }
        }

        /// <summary>
        /// ID and the obsolete PluginID write the same field, so whichever is set last wins.
        /// </summary>
        public string ID
        {
            get { return _info.PluginId.ToString(); }
            set { _info.PluginId = value != null ? new Guid( value ) : Guid.Empty; }
        }

        public string PublicName
        {
            get { return _info.PublicName; }
            set { _info.PublicName = value; }
        }

        public string Description
        {
            get { return _info.Description; }
            set { _info.Description = value != null ? value : string.Empty; }
        }

        public ConfigPluginStatus DefaultPluginStatus
        {
            get { return _info.DefaultPluginStatus; }
            set { _info.DefaultPluginStatus = value; }
        }

        public string Version
        {
            get { return _info.Version.ToString(); }
            set { _info.Version = value != null ? new Version( value ) : null; }
        }

        public Uri RefUrl
        {
            get { return _info.RefUrl; }
            set { _info.RefUrl = value; }
        }

        public string[] Categories
        {
            get { return _info.Categories.ToArray( ); }
            // A null or empty array is stored as null rather than as an empty list.
            set { _info.Categories = value != null && value.Length > 0 ? new ReadOnlyListOnIList<string>( value ) : null; }
        }
    }

    [AttributeUsage( AttributeTargets.Class, AllowMultiple = false, Inherited = false )]
    public class PRIVOLIAPluginEditorInfoAttribute : PRIVOLIAPluginInfoAttribute
    {
        PRIVOLIAPluginEditorInfo _editorInfo;

        // Guid cannot be used in attribute constructors, hence the string
        public PRIVOLIAPluginEditorInfoAttribute( string guid )
            : base( guid )
        {
            // Editor data is kept apart from the base info and is read only through EditorInfo.
            _editorInfo = new PRIVOLIAPluginEditorInfo();
        }

        public string EditorOf
        {
            get { return _editorInfo.EditorOf.ToString(); }
            set { _editorInfo.EditorOf = new Guid( value ); }
        }

        public ConfigTypeDescriptor AvailableTypes
        {
            get { return _editorInfo.AvailableTypes; }
            // This is a flag combination; GetEditorPlugins and the info layer's editor map test it
            // one bit at a time.
            set { _editorInfo.AvailableTypes = value; }
        }

        public IPluginEditorInfo EditorInfo
        {
            get { return _editorInfo; }
        }
    }
}
