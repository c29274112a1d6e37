using System;

namespace PRIVOLIA.Plugins
{
    /// <summary>
    /// Carries the skin whose position or size is announced.
    /// </summary>
    public class SkinInfoEventArgs : EventArgs
    {
        public readonly SkinInfo SkinInfo;
        public SkinInfoEventArgs( SkinInfo skinInfo )
        {
            SkinInfo = skinInfo;
        }
    }

    /// <summary>
    /// Asks the named form to move to the given state.
    /// </summary>
    public class ChangeFormStateEventArgs : EventArgs
    {
        public readonly string FormName;
        public readonly PRIVOLIAFormStatus FormStatus;
        public ChangeFormStateEventArgs( string formName, PRIVOLIAFormStatus formStatus )
        {
            FormName = formName;
            FormStatus = formStatus;
        }
    }

    /// <summary>
    /// Raised before a command is sent; a handler sets Canceled to stop it.
    /// </summary>
    public class CommandSendingEventArgs : EventArgs
    {
        public readonly string Command;
        public bool Canceled;
        public CommandSendingEventArgs( string command )
        {
            Command = command;
        }
    }

    /// <summary>
    /// Names the element that is highlighted.
    /// </summary>
    public class HighLightedEventArgs : EventArgs
    {
        public readonly string Element;
        public HighLightedEventArgs( string element )
        {
            Element = element;
        }
    }

    /// <summary>
    /// Raised before a key is sent; a handler sets Canceled to stop it.
    /// </summary>
    public class KeySendingEventArgs : EventArgs
    {
        public readonly string Key;
        public bool Canceled;
        public KeySendingEventArgs( string key )
        {
            Key = key;
        }
    }

    /// <summary>
    /// A pointer position with the button that acted there.
    /// </summary>
    public class PointerDeviceEventArgs : EventArgs
    {
        public readonly int X;
        public readonly int Y;
        public readonly ButtonInfo ButtonInfo;
        public PointerDeviceEventArgs( int x, int y, ButtonInfo buttonInfo )
        {
            X = x;
            Y = y;
            ButtonInfo = buttonInfo;
        }
    }
}
