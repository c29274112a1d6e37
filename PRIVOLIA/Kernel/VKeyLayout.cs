using System.Collections.Generic;
using System.Xml;
using CK.Core;
using PRIVOLIA.Kernel.SharedDictionary;

namespace PRIVOLIA.Kernel
{
	/// <summary>
	/// The layout of a key in a zone layout: one <see cref="VActualKeyLayout"/> per mode, and always
	/// the <see cref="Default"/> one, used for the modes that have none.
	/// </summary>
	public class VKeyLayout : XmlContextSerializable, JALDATIX.Model.IKeyLayout
	{
		VKeyboardLayoutZone		_zone;
		List<VActualKeyLayout>	_actualKeyLayouts;
		IReadOnlyList<VActualKeyLayout>	_readOnlyActualKeyLayouts;

		internal VKeyLayout( VKeyboardLayoutZone zone )
		{
			_zone = zone;
			_actualKeyLayouts = new List<VActualKeyLayout>();
			_actualKeyLayouts.Add( new VActualKeyLayout( this, new VKeyboardMode() ) );
			_readOnlyActualKeyLayouts = new ReadOnlyListOnIList<VActualKeyLayout>( _actualKeyLayouts );
		}

		#region Navigation

		/// <summary>
		/// Gets the zone layout of this key layout.
		/// </summary>
		public VKeyboardLayoutZone VKeyboardLayoutZone { get { return _zone; } }

		JALDATIX.Model.IKeyboardZoneLayout JALDATIX.Model.IKeyLayout.KeyboardZoneLayout { get { return _zone; } }

		/// <summary>
		/// Gets the layout of the zone layout.
		/// </summary>
		public VKeyboardLayout VKeyboardLayout { get { return _zone.VKeyboardLayout; } }

		/// <summary>
		/// Gets the keyboard of the layout.
		/// </summary>
		public VKeyboard VKeyboard { get { return _zone.VKeyboard; } }

		/// <summary>
		/// Gets the context of the keyboard.
		/// </summary>
		public PRIVOLIAContext PRIVOLIAContext { get { return _zone.PRIVOLIAContext; } }

		/// <summary>
		/// Gets the zone of the keyboard with the name of the zone layout.
		/// </summary>
		public VKeyboardZone VKeyboardZone { get { return _zone.Zone; } }

		/// <summary>
		/// Gets the key of the same index in that zone, null if there is none.
		/// </summary>
		public VKey VKey
		{
			get
			{
				VKeyboardZone z = _zone.Zone;
				return z == null || Index >= z.Count ? null : z[Index];
			}
		}

		/// <summary>
		/// Gets or sets the index of this key layout in its zone layout: setting it moves it there.
		/// </summary>
		public int Index
		{
			get { return _zone.IndexOf( this ); }
			set { _zone.Move( this, value ); }
		}

		#endregion

		#region Actual key layouts

		/// <summary>
		/// Gets the actual key layout of the default mode.
		/// </summary>
		public VActualKeyLayout Default { get { return _actualKeyLayouts[0]; } }

		/// <summary>
		/// Gets the actual key layouts, the default one first.
		/// </summary>
		public IReadOnlyList<VActualKeyLayout> ActualKeyLayouts { get { return _readOnlyActualKeyLayouts; } }

		/// <summary>
		/// Gets the actual key layout of exactly this mode, the <see cref="Default"/> one if there is none.
		/// </summary>
		public VActualKeyLayout Find( VKeyboardMode mode )
		{
			foreach( VActualKeyLayout a in _actualKeyLayouts ) if( a.VMode == mode ) return a;
			return Default;
		}

		/// <summary>
		/// Gets the actual key layout of this mode, created if there is none and the keyboard has
		/// all its modes; otherwise the <see cref="Default"/> one.
		/// </summary>
		public VActualKeyLayout FindOrCreate( VKeyboardMode mode )
		{
			return FindOrCreate( mode, true );
		}

		VActualKeyLayout FindOrCreate( VKeyboardMode mode, bool onlyKnownModes )
		{
			VActualKeyLayout a = Find( mode );
			if( a.VMode != mode && (!onlyKnownModes || VKeyboard == null || mode.IsIn( VKeyboard.Modes )) )
			{
				a = new VActualKeyLayout( this, mode );
				_actualKeyLayouts.Add( a );
				if( VKeyboard != null ) VKeyboard.OnActualKeyLayoutAdded( new VActualKeyLayoutEventArgs( VKeyboard, a ) );
			}
			return a;
		}

		/// <summary>
		/// Removes the actual key layout of this mode (never the default one).
		/// </summary>
		public void Remove( VKeyboardMode mode )
		{
			VActualKeyLayout a = Find( mode );
			if( a != Default )
			{
				_actualKeyLayouts.Remove( a );
				if( VKeyboard != null ) VKeyboard.OnActualKeyLayoutRemoved( new VActualKeyLayoutEventArgs( VKeyboard, a ) );
			}
		}

		internal void OnRenameMode( string previousMode, string newMode )
		{
			foreach( VActualKeyLayout a in _actualKeyLayouts ) a.OnRenameMode( previousMode, newMode );
		}

		internal void RemoveConfig( PRIVOLIA.Kernel.SharedDictionary.SharedDictionary dic )
		{
			foreach( VActualKeyLayout a in _actualKeyLayouts ) dic.Remove( a, true );
			dic.Remove( this, true );
		}

		#endregion

		#region Xml

		internal override void Write( XmlWriter w, SharedDictionaryWriter dicWriter )
		{
			w.WriteStartElement( "KeyLayout" );
			dicWriter.WritePluginData( w, this );
			foreach( VActualKeyLayout a in _actualKeyLayouts ) a.Write( w, dicWriter );
			w.WriteFullEndElement();
		}

		internal override bool Read( XmlReader r, SharedDictionaryReader dicReader )
		{
			return Read( r, dicReader, false );
		}

		/// <summary>
		/// Reads a KeyLayout element keeping only the modes of the keyboard, then moves this key
		/// layout to indexTarget.
		/// </summary>
		internal bool Import( XmlReader r, SharedDictionaryReader dicReader, int indexTarget )
		{
			Read( r, dicReader, true );
			if( Index != indexTarget ) Index = indexTarget;
			return true;
		}

		bool Read( XmlReader r, SharedDictionaryReader dicReader, bool onlyKnownModes )
		{
			r.ReadStartElement( "KeyLayout" );
			dicReader.ReadPluginData( r, this );
			while( r.IsStartElement( "ActualKeyLayout" ) )
			{
				VKeyboardMode m = new VKeyboardMode( r.GetAttribute( "Mode" ) );
				VActualKeyLayout a = FindOrCreate( m, onlyKnownModes );
				if( a.VMode == m ) a.Read( r, dicReader );
				else r.Skip();
			}
			r.ReadEndElement();
			return true;
		}

		#endregion
	}
}
