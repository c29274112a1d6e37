using System.Collections.Generic;
using System.Xml;
using CK.Core;
using PRIVOLIA.Kernel.SharedDictionary;

namespace PRIVOLIA.Kernel
{
	/// <summary>
	/// The layout of a zone in a keyboard layout: one <see cref="VKeyLayout"/> per key of the zone,
	/// at the index of its key.
	/// </summary>
	public class VKeyboardLayoutZone : XmlContextSerializable, JALDATIX.Model.IKeyboardZoneLayout
	{
		VKeyboardLayout		_layout;
		string				_name;
		List<VKeyLayout>	_keyLayouts;
		IReadOnlyList<VKeyLayout>	_readOnlyKeyLayouts;

		internal VKeyboardLayoutZone( VKeyboardLayout layout, string name )
		{
			_layout = layout;
			_name = name;
			_keyLayouts = new List<VKeyLayout>();
			_readOnlyKeyLayouts = new ReadOnlyListOnIList<VKeyLayout>( _keyLayouts );
		}

		#region Navigation

		/// <summary>
		/// Gets the layout of this zone layout.
		/// </summary>
		public VKeyboardLayout VKeyboardLayout { get { return _layout; } }

		/// <summary>
		/// Gets the keyboard of the layout.
		/// </summary>
		public VKeyboard VKeyboard { get { return _layout.VKeyboard; } }

		/// <summary>
		/// Gets the context of the keyboard.
		/// </summary>
		public PRIVOLIAContext PRIVOLIAContext { get { return _layout.PRIVOLIAContext; } }

		/// <summary>
		/// Gets the zone of the keyboard with the name of this zone layout, null if there is none.
		/// </summary>
		public VKeyboardZone Zone { get { return VKeyboard == null ? null : VKeyboard.FindZone( _name ); } }

		/// <summary>
		/// Gets the zone of the keyboard with the name of this zone layout, null if there is none.
		/// </summary>
		public VKeyboardZone VKeyboardZone { get { return Zone; } }

		JALDATIX.Model.IKeyboard JALDATIX.Model.IKeyboardZoneLayout.Keyboard { get { return VKeyboard; } }

		JALDATIX.Model.IKeyboardZone JALDATIX.Model.IKeyboardZoneLayout.Zone { get { return Zone; } }

		/// <summary>
		/// Gets the name of this zone layout: the name of its zone.
		/// </summary>
		public string Name { get { return _name; } }

		internal void SetName( string name )
		{
			_name = name;
		}

		#endregion

		#region Key layouts

		/// <summary>
		/// Gets or sets the number of key layouts: key layouts are added or removed at the end.
		/// </summary>
		public int Count
		{
			get { return _keyLayouts.Count; }
			set
			{
				while( _keyLayouts.Count < value ) _keyLayouts.Add( new VKeyLayout( this ) );
				if( _keyLayouts.Count > value ) _keyLayouts.RemoveRange( value, _keyLayouts.Count - value );
			}
		}

		/// <summary>
		/// Gets the key layout at this index.
		/// </summary>
		public VKeyLayout this[int index] { get { return _keyLayouts[index]; } }

		/// <summary>
		/// Gets the key layouts, in the order of the keys.
		/// </summary>
		public IReadOnlyList<VKeyLayout> KeyLayouts { get { return _readOnlyKeyLayouts; } }

		internal void InsertAt( int index )
		{
			_keyLayouts.Insert( index, new VKeyLayout( this ) );
		}

		internal void RemoveAt( int index )
		{
			_keyLayouts.RemoveAt( index );
		}

		internal int IndexOf( VKeyLayout kl )
		{
			return _keyLayouts.IndexOf( kl );
		}

		/// <summary>
		/// Moves a key layout to another index.
		/// </summary>
		internal void Move( VKeyLayout kl, int index )
		{
			_keyLayouts.Remove( kl );
			_keyLayouts.Insert( index, kl );
		}

		internal void RemoveConfig( PRIVOLIA.Kernel.SharedDictionary.SharedDictionary dic )
		{
			foreach( VKeyLayout kl in _keyLayouts ) kl.RemoveConfig( dic );
			dic.Remove( this, true );
		}

		#endregion

		#region Xml

		internal override void Write( XmlWriter w, SharedDictionaryWriter dicWriter )
		{
			w.WriteStartElement( "LayoutZone" );
			w.WriteAttributeString( "Name", _name );
			dicWriter.WritePluginData( w, this );
			foreach( VKeyLayout kl in _keyLayouts ) kl.Write( w, dicWriter );
			w.WriteFullEndElement();
		}

		/// <summary>
		/// Reads the key layouts of a LayoutZone element (its Name is read by the layout) into the
		/// key layouts of the same index, added when missing.
		/// </summary>
		internal override bool Read( XmlReader r, SharedDictionaryReader dicReader )
		{
			return Import( r, dicReader, null );
		}

		/// <summary>
		/// Like <see cref="Read"/>, but reads only the key layouts that have a key in the zone zoneName
		/// of the keyboard and, in them, only the modes of the keyboard. A null zoneName reads all.
		/// </summary>
		internal bool Import( XmlReader r, SharedDictionaryReader dicReader, string zoneName )
		{
			VKeyboardZone z = zoneName == null || VKeyboard == null ? null : VKeyboard.FindZone( zoneName );
			r.ReadStartElement( "LayoutZone" );
			dicReader.ReadPluginData( r, this );
			for( int i = 0; r.IsStartElement( "KeyLayout" ); ++i )
			{
				if( z != null && i >= z.Count ) r.Skip();
				else
				{
					if( i >= Count ) Count = i + 1;
					if( zoneName == null ) this[i].Read( r, dicReader );
					else this[i].Import( r, dicReader, i );
				}
			}
			r.ReadEndElement();
			return true;
		}

		#endregion
	}
}
