/*
 * Defines an event payload that carries one untyped object, and an abstract base for types that
 * write themselves to XML and read themselves back, each pass also taking a shared-dictionary
 * writer or reader.
 */
using System.Xml;
using PRIVOLIA.Kernel.SharedDictionary;


namespace PRIVOLIA.Kernel
{
	#region PRIVOLIAEventArgs

	public class PRIVOLIAEventArgs
	{
		#region fields

		public readonly object ob;

		#endregion

		#region constructor

		/// <summary>
		/// Only code in this assembly can create these; the object is stored as given, including
		/// null.
		/// </summary>
		internal PRIVOLIAEventArgs(object o)
		{
			ob = o;
		}	
	
		#endregion

	}
	#endregion

	public abstract class XmlContextSerializable
	{
		#region methods

		#region write methods

		#region Dictionary

		internal abstract void Write(XmlWriter w, SharedDictionaryWriter dicWriter);
		
		#endregion
		#endregion

		#region read methods

		#region Dictionary

		internal abstract bool Read(XmlReader r, SharedDictionaryReader dicReader);
		
		#endregion

		#endregion
	
		#endregion
	}
}
