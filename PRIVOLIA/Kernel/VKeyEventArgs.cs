namespace PRIVOLIA.Kernel
{
	#region Delegates

	public delegate void VKeyEventHandler( object sender, VKeyEventArgs e );
	public delegate void VKeyMovedEventHandler( object sender, VKeyMovedEventArgs e );
	public delegate void VKeyPropertyEventHandler( object sender, VKeyPropertyEventArgs e );
	public delegate void VActualKeyEventHandler( object sender, VActualKeyEventArgs e );
	public delegate void VKeyInteractionEventHandler( object sender, VKeyInteractionEventArgs e );
	public delegate void VActualKeyLayoutEventHandler( object sender, VActualKeyLayoutEventArgs e );

	#endregion

	#region VKeyEventArgs

	/// <summary>
	/// Carries the key that was added to or removed from a keyboard.
	/// </summary>
	public class VKeyEventArgs : VKeyboardEventArgs
	{
		/// <summary>
		/// The key concerned.
		/// </summary>
		public readonly VKey Key;

		internal VKeyEventArgs( VKeyboard kb, VKey k )
			: base( kb )
		{
			Key = k;
		}
	}

	#endregion

	#region VKeyMovedEventArgs

	/// <summary>
	/// Carries a key that moved in its zone and the index it had before.
	/// </summary>
	public class VKeyMovedEventArgs : VKeyEventArgs
	{
		/// <summary>
		/// The index of the key before it moved.
		/// </summary>
		public readonly int PreviousIndex;

		internal VKeyMovedEventArgs( VKeyboard kb, VKey k, int prevIndex )
			: base( kb, k )
		{
			PreviousIndex = prevIndex;
		}
	}

	#endregion

	#region VKeyPropertyEventArgs

	/// <summary>
	/// Carries a key and the name of its property that changed.
	/// </summary>
	public class VKeyPropertyEventArgs : VKeyEventArgs
	{
		/// <summary>
		/// The name of the changed property.
		/// </summary>
		public readonly string PropertyName;

		internal VKeyPropertyEventArgs( VKey k, string propertyName )
			: base( k.VKeyboard, k )
		{
			PropertyName = propertyName;
		}
	}

	#endregion

	#region VActualKeyEventArgs

	/// <summary>
	/// Carries a key and one of its actual keys.
	/// </summary>
	public class VActualKeyEventArgs : VKeyEventArgs
	{
		/// <summary>
		/// The actual key concerned.
		/// </summary>
		public readonly VActualKey ActualKey;

		internal VActualKeyEventArgs( VKey k, VActualKey ak )
			: base( k.VKeyboard, k )
		{
			ActualKey = ak;
		}
	}

	#endregion

	#region VKeyInteractionEventArgs

	/// <summary>
	/// Carries a key that went down, went up or was pressed, and its actual key at that time
	/// (whose commands are the ones to send).
	/// </summary>
	public class VKeyInteractionEventArgs : VActualKeyEventArgs
	{
		internal VKeyInteractionEventArgs( VKey k, VActualKey ak )
			: base( k, ak )
		{
		}
	}

	#endregion

	#region VActualKeyLayoutEventArgs

	/// <summary>
	/// Carries an actual key layout that was added or removed.
	/// </summary>
	public class VActualKeyLayoutEventArgs : VKeyboardEventArgs
	{
		/// <summary>
		/// The actual key layout concerned.
		/// </summary>
		public readonly VActualKeyLayout ActualKeyLayout;

		internal VActualKeyLayoutEventArgs( VKeyboard kb, VActualKeyLayout akl )
			: base( kb )
		{
			ActualKeyLayout = akl;
		}
	}

	#endregion
}
