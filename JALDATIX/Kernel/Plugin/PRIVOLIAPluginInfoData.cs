/*
 * Two mutable holders of plugin metadata: one for the plugin attribute's values and one for the
 * editor attribute's, each property a plain get and set on its field. The plugin holder starts
 * with an empty description, version 0.0 and the shared empty category list. Its id, name, link
 * and icon stay at their type defaults until set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CK.Core;

namespace JALDATIX.Kernel.Plugin
{
    /// <summary>
    /// What the plugin attribute sets; discovery then fills the name, description and icon from
    /// the plugin's resources.
    /// </summary>
    public class PRIVOLIAPluginInfo : IPluginInfo
    {
        Guid _pluginId;
        string _publicName;
        string _description;
        ConfigPluginStatus _defaultPluginStatus;
        Version _version;
        Uri _refUrl;
        /// <summary>
        /// Starts as the shared empty instance, but the setter accepts null, which is why the
        /// category manager tests for null before reading it.
        /// </summary>
        IReadOnlyList<string> _categories;
        Icon _icon;

        public PRIVOLIAPluginInfo()
        {
            _description = string.Empty;
            _version = new Version( 0, 0 );
            _categories = ReadOnlyListEmpty<string>.Empty;
        }

        public Guid PluginId
        {
            get { return _pluginId; }
            set { _pluginId = value; }
        }

        public string PublicName
        {
            get { return _publicName; }
            set { _publicName = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public ConfigPluginStatus DefaultPluginStatus
        {
            get { return _defaultPluginStatus; }
            set { _defaultPluginStatus = value; }
        }

        public Version Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public Uri RefUrl
        {
            get { return _refUrl; }
            set { _refUrl = value; }
        }

        /// <summary>
        /// Empty when the attribute does not set any category; null when it sets a null or empty array.
        /// </summary>
        public IReadOnlyList<string> Categories
        {
            get { return _categories; }
            set { _categories = value; }
        }

        public Icon Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public IPluginInfo Clone()
        {
            // MemberwiseClone copies the fields one by one, so the clone shares the same category
            // list and icon objects with this instance. Assigning a property on either one
            // afterwards does not change the other.
            return (IPluginInfo)MemberwiseClone();
        }
    }

    /// <summary>
    /// What the editor attribute sets.
    /// </summary>
    public class PRIVOLIAPluginEditorInfo : IPluginEditorInfo
    {
        /// <summary>
        /// Until set, EditorOf is the empty Guid and AvailableTypes is None, with no target bit.
        /// </summary>
        Guid _editorOf;
        ConfigTypeDescriptor _availableTypes;

        public Guid EditorOf
        {
            get { return _editorOf; }
            set { _editorOf = value; }
        }

        public ConfigTypeDescriptor AvailableTypes
        {
            get { return _availableTypes; }
            set { _availableTypes = value; }
        }
    }
}
