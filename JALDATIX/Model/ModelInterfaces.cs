namespace JALDATIX.Model
{
    /// <summary>
    /// A keyboard, seen by the configuration accessor.
    /// </summary>
    public interface IKeyboard
    {
        /// <summary>
        /// Gets the current layout of the keyboard.
        /// </summary>
        IKeyboardLayout CurrentLayout { get; }
    }

    /// <summary>
    /// A zone of a keyboard.
    /// </summary>
    public interface IKeyboardZone
    {
        /// <summary>
        /// Gets the layout of this zone in the current layout of its keyboard.
        /// </summary>
        IKeyboardZoneLayout CurrentLayout { get; }
    }

    /// <summary>
    /// A key of a zone.
    /// </summary>
    public interface IKey
    {
        /// <summary>
        /// Gets the layout of this key in the current layout of its keyboard.
        /// </summary>
        IKeyLayout CurrentLayout { get; }
    }

    /// <summary>
    /// The key as it is in one mode of its keyboard.
    /// </summary>
    public interface IActualKey
    {
        /// <summary>
        /// Gets the layout of this actual key in the current layout of its keyboard.
        /// </summary>
        IActualKeyLayout CurrentLayout { get; }
    }

    /// <summary>
    /// A layout of a keyboard.
    /// </summary>
    public interface IKeyboardLayout
    {
    }

    /// <summary>
    /// The layout of a zone in a keyboard layout.
    /// </summary>
    public interface IKeyboardZoneLayout
    {
        /// <summary>
        /// Gets the keyboard of this zone layout.
        /// </summary>
        IKeyboard Keyboard { get; }

        /// <summary>
        /// Gets the zone of this zone layout.
        /// </summary>
        IKeyboardZone Zone { get; }
    }

    /// <summary>
    /// The layout of a key in a zone layout.
    /// </summary>
    public interface IKeyLayout
    {
        /// <summary>
        /// Gets the zone layout that holds this key layout.
        /// </summary>
        IKeyboardZoneLayout KeyboardZoneLayout { get; }
    }

    /// <summary>
    /// The layout of an actual key in a key layout.
    /// </summary>
    public interface IActualKeyLayout
    {
        /// <summary>
        /// Gets the key of this actual key layout.
        /// </summary>
        IKey Key { get; }
    }
}
