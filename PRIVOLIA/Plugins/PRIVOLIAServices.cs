/*
 * Defines the data objects and enums carried by plugin-service notifications. Most classes store
 * their constructor arguments in readonly fields and never change afterwards. The scroll-zone,
 * scroll-enable and predicted-word classes instead expose writable public fields. Several of these
 * classes do not derive from EventArgs. CommandSentEventArgs is built from a
 * CommandSendingEventArgs.
 */
using System;

namespace PRIVOLIA.Plugins
{
    public class ScrollZoneEventArgs
    {
        public string Zone;
        public ScrollZoneEventArgs(string zone)
        {
            Zone = zone;
        }
    }

    public class ScrollEnableEventArgs
    {
        public bool Enable;
        public ScrollEnableEventArgs(bool enable)
        {
            Enable = enable;
        }
    }

    public class CommandSentEventArgs : EventArgs
    {
        public readonly string Command;
        public readonly bool Canceled;
        /// <summary>
        /// Copies the command and canceled flag from the sending-stage arguments once, so later
        /// changes to s do not show up here.
        /// </summary>
        public CommandSentEventArgs(CommandSendingEventArgs s)
        {
            Command = s.Command;
            Canceled = s.Canceled;
        }
    }
	
	public class PredictedWordEventArgs
	{
		public int Index;
		public PredictedWordEventArgs(int index)
		{
		    Index = index;
		}		
	}
	
	public enum ButtonInfo
	{
	    None          = 0x00000000,
	    /// <summary>
	    /// Each nonzero value is a distinct single bit (bit 20 and bit 21), so the two can be
	    /// combined with bitwise OR without overlapping.
	    /// </summary>
	    DefaultButton = 0x00100000,
	    XButton       = 0x00200000,
	}
	
	public class KeySentEventArgs : EventArgs
	{
		public readonly string Key;
		public KeySentEventArgs(string key)
		{
		    Key = key;
		}
	}
	
		
	public class MinimizeEventArgs : EventArgs
	{
		public readonly string FormNameToMinimize;
		public MinimizeEventArgs(string name)
		{
		    FormNameToMinimize = name;
		}
	}



	public class MenuOpenEventArgs : EventArgs
	{
		public readonly string Menu;
		public MenuOpenEventArgs(string menu)
		{
		    Menu = menu;
		}
	}
	
	public class ModeChangedEventArgs : EventArgs
	{
		public readonly string Mode;
		public ModeChangedEventArgs(string mode)
		{
		    Mode = mode;
		}	
	}
	
		
	public class LaunchAppEventArgs : EventArgs
	{
		public readonly string ApplicationName;
		public LaunchAppEventArgs(string path, string parameters)
		{
		    // Joins path and parameters with one space, so "app.exe" and "-v" give "app.exe -v".
		    // Empty parameters leave a trailing space.
		    ApplicationName = path + " " + parameters;
		}
	}
		
	public class FadingEventArgs : EventArgs
	{
		public readonly int Duration;
		public readonly float TargetOpacity;
		public readonly float InitialOpacity;
		public readonly string FadingObjectName;
		
		/// <summary>
		/// Initial opacity comes before target opacity in the parameter list, and each is assigned
		/// to the field of the same name.
		/// </summary>
		public FadingEventArgs(string fadingObjectName, int duration, float initialOpacity, float targetOpacity)
		{	
			FadingObjectName = fadingObjectName;
			Duration = duration;
			TargetOpacity = targetOpacity;
			InitialOpacity = initialOpacity;
		}
	}

    public class ZoomActionEventArgs
    {
        public readonly bool ZoomMinus;
        public readonly bool ZoomPlus;

        /// <summary>
        /// The two flags are stored independently with no check, so both may be true at once.
        /// </summary>
        public ZoomActionEventArgs(bool minus, bool plus)
        {
            ZoomMinus = minus;
            ZoomPlus = plus;
        }
    }
	
    public enum PRIVOLIAFormStatus
    {
        Maximize,
        Minimize,
        Maximizing,
        Minimizing
    };
	
	public class SkinInfo
	{
		public readonly int XPosition;
		public readonly int YPosition;
		public readonly int Width;
		public readonly int Height;
		public readonly string Name;
		/// <summary>
		/// Stores position and size exactly as given, with no range check.
		/// </summary>
		public SkinInfo(string name, int x, int y, int width, int height)
		{
		    Name = name;
		    XPosition = x;
		    YPosition = y;
		    Width = width;
		    Height = height;
		}
	}
	
	
}
