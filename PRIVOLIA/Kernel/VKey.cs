using System.Collections.Generic;
using System.Xml;
using PRIVOLIA.Kernel.SharedDictionary;

namespace PRIVOLIA.Kernel
{
	/// <summary>
	/// A key of a zone. It has one <see cref="VActualKey"/> per mode it is defined for, and
	/// always the <see cref="Default"/> one (for the default mode).
	/// </summary>
	public class VKey : XmlContextSerializable, JALDATIX.Model.IKey
	{
		VKeyboardZone		_zone;
		List<VActualKey>	_actualKeys;
		VActualKey			_snapped;

		/// <summary>
		/// Creates a key with only its default actual key. Add it to a zone to use it.
		/// </summary>
		public VKey()
		{
			_actualKeys = new List<VActualKey>();
			_actualKeys.Add( new VActualKey( this, new VKeyboardMode() ) );
		}

		#region Navigation

		/// <summary>
		/// Gets the zone of this key, null when it is in none.
		/// </summary>
		public VKeyboardZone Zone
		{
			get { return _zone; }
			internal set { _zone = value; }
		}

		/// <summary>
		/// Gets the zone of this key, null when it is in none.
		/// </summary>
		public VKeyboardZone VKeyboardZone { get { return _zone; } }

		/// <summary>
		/// Gets the keyboard of this key, null when it is in no zone.
		/// </summary>
		public VKeyboard VKeyboard { get { return _zone == null ? null : _zone.VKeyboard; } }

		/// <summary>
		/// Gets the context of this key, null when it is in none.
		/// </summary>
		public PRIVOLIAContext PRIVOLIAContext { get { return VKeyboard == null ? null : VKeyboard.Context; } }

		/// <summary>
		/// Gets the index of this key in its zone.
		/// </summary>
		public int Index { get { return _zone == null ? -1 : _zone.IndexOf( this ); } }

		/// <summary>
		/// Gets the layout of this key in the current layout of its keyboard.
		/// </summary>
		public VKeyLayout CurrentLayout { get { return VKeyboard == null ? null : VKeyboard.CurrentLayout.FindZone( _zone.Name )[Index]; } }

		JALDATIX.Model.IKeyLayout JALDATIX.Model.IKey.CurrentLayout { get { return CurrentLayout; } }

		#endregion

		#region Actual keys

		/// <summary>
		/// Gets the actual key of the default mode.
		/// </summary>
		public VActualKey Default { get { return _actualKeys[0]; } }

		/// <summary>
		/// Gets the actual key for the current mode of the keyboard: the one with the most modes
		/// among those whose modes are all in the current mode (at least the default one).
		/// </summary>
		public VActualKey Current
		{
			get
			{
				VActualKey best = Default;
				if( VKeyboard == null ) return best;
				string[] current = VKeyboard.CurrentMode.Parts;
				foreach( VActualKey a in _actualKeys )
				{
					if( a.VMode.Parts.Length > best.VMode.Parts.Length && a.VMode.IsIn( current ) ) best = a;
				}
				return best;
			}
		}

		/// <summary>
		/// Gets the actual key of exactly this mode, null if there is none.
		/// </summary>
		public VActualKey Find( VKeyboardMode mode )
		{
			foreach( VActualKey a in _actualKeys ) if( a.VMode == mode ) return a;
			return null;
		}

		/// <summary>
		/// Gets the actual key of this mode, created if there is none.
		/// </summary>
		public VActualKey FindOrCreate( VKeyboardMode mode )
		{
			VActualKey a = Find( mode );
			if( a == null )
			{
				a = new VActualKey( this, mode );
				_actualKeys.Add( a );
				if( VKeyboard != null ) VKeyboard.OnActualKeyAdded( new VActualKeyEventArgs( this, a ) );
			}
			return a;
		}

		internal void OnRemoveMode( VKeyboardMode mode )
		{
			foreach( VActualKey a in _actualKeys.ToArray() )
			{
				if( a.VMode.HasMode( mode.ToString() ) )
				{
					_actualKeys.Remove( a );
					VKeyboard.OnActualKeyRemoved( new VActualKeyEventArgs( this, a ) );
				}
			}
		}

		internal void OnRenameMode( string previousMode, string newMode )
		{
			foreach( VActualKey a in _actualKeys ) a.OnRenameMode( previousMode, newMode );
		}

		/// <summary>
		/// Called with true before the current mode of the keyboard changes and with false after:
		/// when the current actual key changed, KeyPropertyChanged is raised for "Current".
		/// </summary>
		internal void Snap( bool before )
		{
			if( before ) _snapped = Current;
			else if( _snapped != Current ) VKeyboard.OnKeyPropertyChanged( new VKeyPropertyEventArgs( this, "Current" ) );
		}

		internal void RemoveConfig( PRIVOLIA.Kernel.SharedDictionary.SharedDictionary dic )
		{
			foreach( VActualKey a in _actualKeys ) dic.Remove( a, true );
			dic.Remove( this, true );
		}

		#endregion

		#region Interaction

		/// <summary>
		/// Reports that this key went down: raises the KeyDown event of the keyboard.
		/// </summary>
		public void Down()
		{
			if( VKeyboard != null ) VKeyboard.OnKeyDown( new VKeyInteractionEventArgs( this, Current ) );
		}

		/// <summary>
		/// Reports that this key went up: raises the KeyUp event of the keyboard.
		/// </summary>
		public void Up()
		{
			if( VKeyboard != null ) VKeyboard.OnKeyUp( new VKeyInteractionEventArgs( this, Current ) );
		}

		/// <summary>
		/// Reports that this key was pressed: raises KeyDown, KeyUp then KeyPressed on the keyboard,
		/// all with the actual key that was current when the press started.
		/// </summary>
		public void Press()
		{
			if( VKeyboard == null ) return;
			VKeyInteractionEventArgs e = new VKeyInteractionEventArgs( this, Current );
			VKeyboard.OnKeyDown( e );
			VKeyboard.OnKeyUp( e );
			VKeyboard.OnKeyPressed( e );
		}

		#endregion

		#region Copy/Paste

		/// <summary>
		/// Returns this key and its layouts in every layout of the keyboard as an XML string.
		/// </summary>
		public string Copy()
		{
			using( ContextElementWriter w = ContextElementWriter.Create( PRIVOLIAContext, "VKey" ) )
			{
				w.Write( this );
				foreach( VKeyboardLayout l in VKeyboard.Layouts )
				{
					w.WriteComment( "Layout", l.Name );
					w.Write( l.FindZone( _zone.Name )[Index] );
				}
				return w.Flush();
			}
		}

		/// <summary>
		/// Adds at the end of zone a new key read from the result of <see cref="Copy"/>, keeping only
		/// the modes that the keyboard of zone has, and returns it.
		/// </summary>
		public static VKey Paste( string xmlContent, VKeyboardZone zone )
		{
			using( ContextElementReader r = ContextElementReader.Create( zone.PRIVOLIAContext, xmlContent ) )
			{
				VKey k = new VKey();
				zone.Add( k );
				r.ImportVKey( k, zone.VKeyboard.Modes );
				string layoutName;
				while( (layoutName = r.ReadNextComment( "Layout" )) != null )
				{
					VKeyboardLayout l = zone.VKeyboard.Layouts[layoutName];
					if( l != null ) r.ImportVKeyLayout( l.FindZone( zone.Name )[k.Index], k.Index );
				}
				return k;
			}
		}

		#endregion

		#region Xml

		internal override void Write( XmlWriter w, SharedDictionaryWriter dicWriter )
		{
			w.WriteStartElement( "Key" );
			dicWriter.WritePluginData( w, this );
			foreach( VActualKey a in _actualKeys ) a.Write( w, dicWriter );
			w.WriteFullEndElement();
		}

		internal override bool Read( XmlReader r, SharedDictionaryReader dicReader )
		{
			return Import( r, dicReader, null );
		}

		/// <summary>
		/// Like <see cref="Read"/>, but only the actual keys whose modes are all in modes are read
		/// (all of them when modes is null).
		/// </summary>
		internal bool Import( XmlReader r, SharedDictionaryReader dicReader, IEnumerable<string> modes )
		{
			r.ReadStartElement( "Key" );
			dicReader.ReadPluginData( r, this );
			while( r.IsStartElement( "ActualKey" ) )
			{
				VKeyboardMode m = new VKeyboardMode( r.GetAttribute( "Mode" ) );
				if( modes == null || m.IsIn( modes ) ) FindOrCreate( m ).Read( r, dicReader );
				else r.Skip();
			}
			r.ReadEndElement();
			return true;
		}

		#endregion
	}
}
