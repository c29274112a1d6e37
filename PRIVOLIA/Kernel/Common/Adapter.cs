/*
 * Wraps a single value of any type and exposes it read-only through Inner after construction.
 */
namespace PRIVOLIA.Kernel.Common
{
	#region Adapter
	
	class Adapter<T>
	{
		#region Fields
		
		private T _inner;
		
		#endregion
		
		#region Constructor
		
		public Adapter(T inner) { _inner = inner; }
		
		#endregion
		
		#region Properties
		
		public T Inner { get { return _inner; } }		
		
		#endregion
	}
	
	#endregion
}
