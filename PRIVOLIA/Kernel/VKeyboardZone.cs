using System;
using System.Collections.Generic;
using System.Xml;
using CK.Core;
using PRIVOLIA.Kernel.SharedDictionary;

namespace PRIVOLIA.Kernel
{
	/// <summary>
	/// A named, ordered group of keys of a keyboard. The default zone of a keyboard is named "".
	/// </summary>
	public class VKeyboardZone : XmlContextSerializable, JALDATIX.Model.IKeyboardZone
	{
		VKeyboard		_keyboard;
		string			_name;
		List<VKey>		_keys;
		IReadOnlyList<VKey>	_readOnlyKeys;

		internal VKeyboardZone( VKeyboard kb, string name )
		{
			_keyboard = kb;
			_name = name;
			_keys = new List<VKey>();
			_readOnlyKeys = new ReadOnlyListOnIList<VKey>( _keys );
		}

		#region Navigation

		/// <summary>
		/// Gets the context of the keyboard of this zone.
		/// </summary>
		public PRIVOLIAContext PRIVOLIAContext { get { return _keyboard.Context; } }

		/// <summary>
		/// Gets the keyboard of this zone.
		/// </summary>
		public VKeyboard VKeyboard { get { return _keyboard; } }

		/// <summary>
		/// Gets the layout of this zone in the current layout of its keyboard.
		/// </summary>
		public VKeyboardLayoutZone CurrentLayout { get { return _keyboard.CurrentLayout.FindZone( _name ); } }

		JALDATIX.Model.IKeyboardZoneLayout JALDATIX.Model.IKeyboardZone.CurrentLayout { get { return CurrentLayout; } }

		#endregion

		#region Name

		/// <summary>
		/// Gets the name of this zone.
		/// </summary>
		public string Name { get { return _name; } }

		/// <summary>
		/// Returns the name (trimmed) that a zone gets from the name it is asked to have.
		/// </summary>
		internal static string ValidZoneName( string name )
		{
			return name.Trim();
		}

		/// <summary>
		/// Renames this zone. Returns false when the name is used by another zone of the keyboard
		/// or when this is the default zone, which keeps the empty name.
		/// </summary>
		public bool Rename( string newName )
		{
			newName = ValidZoneName( newName ?? String.Empty );
			if( newName == _name ) return true;
			if( _name.Length == 0 || newName.Length == 0 ) return false;
			return _keyboard.RenameZone( this, newName );
		}

		internal void SetNewName( string newName )
		{
			_name = newName;
		}

		#endregion

		#region Keys

		/// <summary>
		/// Gets the number of keys.
		/// </summary>
		public int Count { get { return _keys.Count; } }

		/// <summary>
		/// Gets the key at this index.
		/// </summary>
		public VKey this[int index] { get { return _keys[index]; } }

		/// <summary>
		/// Gets the keys of this zone, in their order.
		/// </summary>
		public IReadOnlyList<VKey> Keys { get { return _readOnlyKeys; } }

		/// <summary>
		/// Adds a key at the end of this zone.
		/// </summary>
		public void Add( VKey k )
		{
			Insert( _keys.Count, k );
		}

		/// <summary>
		/// Inserts a key at this index: every layout of the keyboard gets its key layout.
		/// </summary>
		public void Insert( int index, VKey k )
		{
			_keys.Insert( index, k );
			k.Zone = this;
			_keyboard.OnKeyAdded( k );
		}

		/// <summary>
		/// Removes a key, its key layouts and its plugin configuration.
		/// </summary>
		public void Remove( VKey k )
		{
			if( k.Zone != this ) return;
			_keyboard.OnKeyRemoved( k );
			_keys.Remove( k );
			if( PRIVOLIAContext != null ) k.RemoveConfig( PRIVOLIAContext.SharedDic );
			k.Zone = null;
		}

		internal int IndexOf( VKey k )
		{
			return _keys.IndexOf( k );
		}

		/// <summary>
		/// The actual keys of a removed mode (alone or combined) are removed.
		/// </summary>
		internal void OnRemoveMode( VKeyboardMode mode )
		{
			foreach( VKey k in _keys ) k.OnRemoveMode( mode );
		}

		/// <summary>
		/// Called by the keyboard before it removes this zone: its plugin configuration is removed.
		/// </summary>
		internal void OnRemove()
		{
			if( PRIVOLIAContext != null ) RemoveConfig( PRIVOLIAContext.SharedDic );
		}

		internal void RemoveConfig( PRIVOLIA.Kernel.SharedDictionary.SharedDictionary dic )
		{
			foreach( VKey k in _keys ) k.RemoveConfig( dic );
			dic.Remove( this, true );
		}

		#endregion

		#region Copy/Paste

		/// <summary>
		/// Returns this zone, its keys and its layouts in every layout of the keyboard as an XML string.
		/// </summary>
		public string Copy()
		{
			using( ContextElementWriter w = ContextElementWriter.Create( PRIVOLIAContext, "VKeyboardZone" ) )
			{
				w.WriteComment( "Zone", _name );
				w.Write( this );
				foreach( VKeyboardLayout l in _keyboard.Layouts )
				{
					w.WriteComment( "Layout", l.Name );
					w.Write( l.FindZone( _name ) );
				}
				return w.Flush();
			}
		}

		/// <summary>
		/// Creates in kb a new zone (with a unique name) from the result of <see cref="Copy"/>,
		/// keeping only the modes that kb has, and returns it.
		/// </summary>
		public static VKeyboardZone Paste( string xmlContent, VKeyboard kb )
		{
			using( ContextElementReader r = ContextElementReader.Create( kb.Context, xmlContent ) )
			{
				VKeyboardZone z = kb.FindOrCreateZone( kb.EnsureUniqueName( r.ReadNextComment( "Zone" ) ) );
				r.ImportVKeyboardZone( z, kb );
				string layoutName;
				while( (layoutName = r.ReadNextComment( "Layout" )) != null )
				{
					VKeyboardLayout l = kb.Layouts[layoutName];
					if( l != null ) r.ImportVKeyboardLayoutZone( l.FindOrCreateZone( z.Name ) );
				}
				return z;
			}
		}

		#endregion

		#region Xml

		internal override void Write( XmlWriter w, SharedDictionaryWriter dicWriter )
		{
			w.WriteStartElement( "Zone" );
			w.WriteAttributeString( "Name", _name );
			dicWriter.WritePluginData( w, this );
			foreach( VKey k in _keys ) k.Write( w, dicWriter );
			w.WriteFullEndElement();
		}

		/// <summary>
		/// Reads the keys of a Zone element and adds them to this zone.
		/// </summary>
		internal override bool Read( XmlReader r, SharedDictionaryReader dicReader )
		{
			return Import( r, dicReader, null );
		}

		/// <summary>
		/// Like <see cref="Read"/>, but the keys keep only the modes that kb has (all when kb is null).
		/// </summary>
		internal bool Import( XmlReader r, SharedDictionaryReader dicReader, VKeyboard kb )
		{
			r.ReadStartElement( "Zone" );
			dicReader.ReadPluginData( r, this );
			while( r.IsStartElement( "Key" ) )
			{
				VKey k = new VKey();
				Add( k );
				k.Import( r, dicReader, kb == null ? null : kb.Modes );
			}
			r.ReadEndElement();
			return true;
		}

		#endregion
	}
}
