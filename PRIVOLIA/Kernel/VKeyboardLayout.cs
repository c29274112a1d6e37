using System;
using System.Collections.Generic;
using System.Xml;
using PRIVOLIA.Kernel.SharedDictionary;

namespace PRIVOLIA.Kernel
{
	/// <summary>
	/// A layout of a keyboard: one <see cref="VKeyboardLayoutZone"/> per zone name.
	/// </summary>
	public class VKeyboardLayout : XmlContextSerializable, JALDATIX.Model.IKeyboardLayout
	{
		string		_name;
		VKeyboard	_keyboard;
		Dictionary<string,VKeyboardLayoutZone>	_zones;

		/// <summary>
		/// Creates a layout named "".
		/// </summary>
		public VKeyboardLayout()
			: this( String.Empty )
		{
		}

		/// <summary>
		/// Creates a layout. Add it to the <see cref="VKeyboard.Layouts"/> of a keyboard to use it.
		/// </summary>
		public VKeyboardLayout( string name )
		{
			_name = name ?? String.Empty;
			_zones = new Dictionary<string,VKeyboardLayoutZone>();
		}

		#region Navigation

		/// <summary>
		/// Gets the keyboard of this layout, null until the layout is added to one.
		/// </summary>
		public VKeyboard VKeyboard
		{
			get { return _keyboard; }
			internal set { _keyboard = value; }
		}

		/// <summary>
		/// Gets the context of the keyboard.
		/// </summary>
		public PRIVOLIAContext PRIVOLIAContext { get { return _keyboard == null ? null : _keyboard.Context; } }

		#endregion

		#region Name

		/// <summary>
		/// Gets the name of this layout (see <see cref="VKeyboardLayoutCollection.RenameLayout"/>).
		/// </summary>
		public string Name { get { return _name; } }

		internal void SetName( string name )
		{
			_name = name;
		}

		#endregion

		#region Zones

		/// <summary>
		/// Gets the zone layouts.
		/// </summary>
		public ICollection<VKeyboardLayoutZone> Zones { get { return _zones.Values; } }

		/// <summary>
		/// Gets the zone layout with this name, null if there is none.
		/// </summary>
		public VKeyboardLayoutZone FindZone( string name )
		{
			VKeyboardLayoutZone lz;
			_zones.TryGetValue( name, out lz );
			return lz;
		}

		/// <summary>
		/// Gets the zone layout with this name, created if there is none.
		/// </summary>
		public VKeyboardLayoutZone FindOrCreateZone( string name )
		{
			VKeyboardLayoutZone lz = FindZone( name );
			if( lz == null )
			{
				lz = new VKeyboardLayoutZone( this, name );
				_zones.Add( name, lz );
			}
			return lz;
		}

		/// <summary>
		/// Gives the zone layout named oldName the name newName (unless that name is used).
		/// </summary>
		public void RenameZone( string oldName, string newName )
		{
			VKeyboardLayoutZone lz = FindZone( oldName );
			if( lz != null && !_zones.ContainsKey( newName ) )
			{
				_zones.Remove( oldName );
				_zones.Add( newName, lz );
				lz.SetName( newName );
			}
		}

		/// <summary>
		/// Removes the zone layout with this name and its plugin configuration.
		/// </summary>
		public void RemoveZone( string name )
		{
			VKeyboardLayoutZone lz = FindZone( name );
			if( lz != null )
			{
				_zones.Remove( name );
				if( PRIVOLIAContext != null ) lz.RemoveConfig( PRIVOLIAContext.SharedDic );
			}
		}

		internal void RemoveConfig( PRIVOLIA.Kernel.SharedDictionary.SharedDictionary dic )
		{
			foreach( VKeyboardLayoutZone lz in _zones.Values ) lz.RemoveConfig( dic );
			dic.Remove( this, true );
		}

		#endregion

		#region Xml

		internal override void Write( XmlWriter w, SharedDictionaryWriter dicWriter )
		{
			w.WriteStartElement( "Layout" );
			w.WriteAttributeString( "Name", _name );
			dicWriter.WritePluginData( w, this );
			foreach( VKeyboardLayoutZone lz in _zones.Values ) lz.Write( w, dicWriter );
			w.WriteFullEndElement();
		}

		/// <summary>
		/// Reads a Layout element (its Name is read by the collection): its zone layouts are read
		/// into the ones of the same name, created when missing.
		/// </summary>
		internal override bool Read( XmlReader r, SharedDictionaryReader dicReader )
		{
			r.ReadStartElement( "Layout" );
			dicReader.ReadPluginData( r, this );
			while( r.IsStartElement( "LayoutZone" ) ) FindOrCreateZone( r.GetAttribute( "Name" ) ).Read( r, dicReader );
			r.ReadEndElement();
			return true;
		}

		#endregion
	}
}
