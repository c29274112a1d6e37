/*
 * Layout event data builds on keyboard event data: the layout variant adds the affected layout,
 * and the size variant also adds a width and height, each set once by internal constructors.
 */
namespace PRIVOLIA.Kernel
{
	#region VKeyboardLayoutEventArgs
	
	public class VKeyboardLayoutEventArgs: VKeyboardEventArgs
	{
		#region Read-only fields
		
		public readonly VKeyboardLayout Layout;
		
		#endregion
		
		#region constructor
		
		internal VKeyboardLayoutEventArgs(VKeyboard kb, VKeyboardLayout l): base(kb)
		{
			Layout = l;
		}
		
		#endregion
	}
	
	#endregion
	
	#region VKeyboardLayoutSizeEventArgs
	
	public class VKeyboardLayoutSizeEventArgs: VKeyboardLayoutEventArgs
	{
		#region Read-only fields
		
		public readonly int Width;
		public readonly int Height;
		
		#endregion
		
		#region constructor
		
		/// <summary>
		/// Passes the keyboard and layout up the chain, so all three levels are filled.
		/// </summary>
		internal VKeyboardLayoutSizeEventArgs(VKeyboard kb, VKeyboardLayout l
			, int width, int height): base(kb, l)
		{
			Width = width;
			Height = height;
		}
		
		#endregion
	}
	
	#endregion
}
