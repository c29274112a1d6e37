/*
 * Event data naming the virtual keyboard an event concerns; the reference is fixed at
 * construction, and only this assembly can create instances.
 */
using System;

namespace PRIVOLIA.Kernel
{
	#region VKeyboardEventArgs
	
	public class VKeyboardEventArgs : EventArgs
	{
		#region fields
		
		#region Read-only
		
		/// <summary>
		/// Read-only field for clavier.
		/// </summary>
		public readonly VKeyboard Keyboard;
		
		#endregion
		
		#endregion
		
		#region constructor
		
		internal VKeyboardEventArgs(VKeyboard kb): base()
		{
			Keyboard = kb;
		}
		
		#endregion
	}
	
	#endregion
}
