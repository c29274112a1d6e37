namespace PRIVOLIA.Kernel
{
	#region Delegates

	public delegate void VKeyboardEventHandler( object sender, VKeyboardEventArgs e );
	public delegate void VKeyboardLayoutEventHandler( object sender, VKeyboardLayoutEventArgs e );
	public delegate void VKeyboardLayoutSizeEventHandler( object sender, VKeyboardLayoutSizeEventArgs e );
	public delegate void VKeyboardZoneEventHandler( object sender, VKeyboardZoneEventArgs e );
	public delegate void VKeyboardModeEventHandler( object sender, VKeyboardModeEventArgs e );
	public delegate void VKeyboardModeAddedEventHandler( object sender, VKeyboardModeAddedEventArgs e );
	public delegate void VKeyboardModeRemovedEventHandler( object sender, VKeyboardModeRemovedEventArgs e );
	public delegate void VKeyboardModeRenamedEventHandler( object sender, VKeyboardModeRenamedEventArgs e );

	#endregion

	#region VKeyboardZoneEventArgs

	/// <summary>
	/// Carries a zone that was added, removed or renamed.
	/// </summary>
	public class VKeyboardZoneEventArgs : VKeyboardEventArgs
	{
		/// <summary>
		/// The zone concerned.
		/// </summary>
		public readonly VKeyboardZone Zone;

		internal VKeyboardZoneEventArgs( VKeyboard kb, VKeyboardZone z )
			: base( kb )
		{
			Zone = z;
		}
	}

	#endregion

	#region VKeyboardModeEventArgs

	/// <summary>
	/// Carries the previous and the new current mode of a keyboard.
	/// </summary>
	public class VKeyboardModeEventArgs : VKeyboardEventArgs
	{
		/// <summary>
		/// The mode before the change.
		/// </summary>
		public readonly VKeyboardMode PreviousMode;
		/// <summary>
		/// The mode after the change.
		/// </summary>
		public readonly VKeyboardMode NewMode;

		internal VKeyboardModeEventArgs( VKeyboard kb, VKeyboardMode previousMode, VKeyboardMode newMode )
			: base( kb )
		{
			PreviousMode = previousMode;
			NewMode = newMode;
		}
	}

	#endregion

	#region VKeyboardModeAddedEventArgs

	/// <summary>
	/// Carries the mode added to a keyboard.
	/// </summary>
	public class VKeyboardModeAddedEventArgs : VKeyboardEventArgs
	{
		/// <summary>
		/// The added mode.
		/// </summary>
		public readonly VKeyboardMode Mode;

		internal VKeyboardModeAddedEventArgs( VKeyboard kb, VKeyboardMode mode )
			: base( kb )
		{
			Mode = mode;
		}
	}

	#endregion

	#region VKeyboardModeRemovedEventArgs

	/// <summary>
	/// Carries the mode removed from a keyboard.
	/// </summary>
	public class VKeyboardModeRemovedEventArgs : VKeyboardEventArgs
	{
		/// <summary>
		/// The removed mode.
		/// </summary>
		public readonly VKeyboardMode Mode;

		internal VKeyboardModeRemovedEventArgs( VKeyboard kb, VKeyboardMode mode )
			: base( kb )
		{
			Mode = mode;
		}
	}

	#endregion

	#region VKeyboardModeRenamedEventArgs

	/// <summary>
	/// Carries the previous and the new name of a renamed mode.
	/// </summary>
	public class VKeyboardModeRenamedEventArgs : VKeyboardEventArgs
	{
		/// <summary>
		/// The name before the rename.
		/// </summary>
		public readonly string PreviousMode;
		/// <summary>
		/// The name after the rename.
		/// </summary>
		public readonly string NewMode;

		internal VKeyboardModeRenamedEventArgs( VKeyboard kb, string previousMode, string newMode )
			: base( kb )
		{
			PreviousMode = previousMode;
			NewMode = newMode;
		}
	}

	#endregion
}
