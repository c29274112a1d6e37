using System;
using JALDATIX.Model;

namespace JALDATIX.Kernel.Config
{
    /// <summary>
    /// The configuration of one plugin, on each object it can be attached to.
    /// </summary>
    public interface IPluginConfigAccessor
    {
        /// <summary>
        /// Raised when a value of this plugin changes, whatever the object.
        /// </summary>
        event EventHandler<ConfigChangedEventArgs> ConfigChanged;
        IObjectPluginConfig Machine { get; }
        IObjectPluginConfig User { get; }
        IObjectPluginConfig Context { get; }
        IObjectPluginConfig this[IKeyboard o] { get; }
        IObjectPluginConfig this[IKeyboardZone o] { get; }
        IObjectPluginConfig this[IKey o] { get; }
        IObjectPluginConfig this[IActualKey o] { get; }
        IObjectPluginConfig this[IKeyboardLayout o] { get; }
        IObjectPluginConfig this[IKeyboardZoneLayout o] { get; }
        IObjectPluginConfig this[IKeyLayout o] { get; }
        IObjectPluginConfig this[IActualKeyLayout o] { get; }
        /// <summary>
        /// The value of the key on the target or, when absent, on the closest object that holds it.
        /// </summary>
        object FindClosestValue( string key, object target );
    }
}
