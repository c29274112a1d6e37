using System.Xml;
using PRIVOLIA.Kernel.SharedDictionary;

namespace PRIVOLIA.Kernel
{
	/// <summary>
	/// The position and size of a key, in one mode, in a layout.
	/// </summary>
	public class VActualKeyLayout : XmlContextSerializable, JALDATIX.Model.IActualKeyLayout
	{
		VKeyLayout		_keyLayout;
		VKeyboardMode	_mode;
		int				_x;
		int				_y;
		int				_w;
		int				_h;

		internal VActualKeyLayout( VKeyLayout keyLayout, VKeyboardMode mode )
		{
			_keyLayout = keyLayout;
			_mode = mode;
		}

		#region Navigation

		/// <summary>
		/// Gets the key layout of this actual key layout.
		/// </summary>
		public VKeyLayout VKeyLayout { get { return _keyLayout; } }

		/// <summary>
		/// Gets the zone layout of the key layout.
		/// </summary>
		public VKeyboardLayoutZone VKeyboardLayoutZone { get { return _keyLayout.VKeyboardLayoutZone; } }

		/// <summary>
		/// Gets the layout of the key layout.
		/// </summary>
		public VKeyboardLayout VKeyboardLayout { get { return _keyLayout.VKeyboardLayout; } }

		/// <summary>
		/// Gets the keyboard of the layout.
		/// </summary>
		public VKeyboard VKeyboard { get { return _keyLayout.VKeyboard; } }

		/// <summary>
		/// Gets the context of the keyboard.
		/// </summary>
		public PRIVOLIAContext PRIVOLIAContext { get { return _keyLayout.PRIVOLIAContext; } }

		/// <summary>
		/// Gets the zone of the key.
		/// </summary>
		public VKeyboardZone VKeyboardZone { get { return _keyLayout.VKeyboardZone; } }

		/// <summary>
		/// Gets the key of the key layout, null if there is none.
		/// </summary>
		public VKey VKey { get { return _keyLayout.VKey; } }

		JALDATIX.Model.IKey JALDATIX.Model.IActualKeyLayout.Key { get { return VKey; } }

		/// <summary>
		/// Gets the actual key of the key for exactly this mode, null if there is none.
		/// </summary>
		public VActualKey VActualKey
		{
			get { return VKey == null ? null : VKey.Find( _mode ); }
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the mode of this actual key layout.
		/// </summary>
		public VKeyboardMode VMode { get { return _mode; } }

		/// <summary>
		/// Gets the left position.
		/// </summary>
		public int X { get { return _x; } }

		/// <summary>
		/// Gets the top position.
		/// </summary>
		public int Y { get { return _y; } }

		/// <summary>
		/// Gets the width.
		/// </summary>
		public int W { get { return _w; } }

		/// <summary>
		/// Gets the height.
		/// </summary>
		public int H { get { return _h; } }

		/// <summary>
		/// Sets the position and the size.
		/// </summary>
		public void SetProperties( int x, int y, int w, int h )
		{
			_x = x;
			_y = y;
			_w = w;
			_h = h;
		}

		internal void OnRenameMode( string previousMode, string newMode )
		{
			if( _mode.HasMode( previousMode ) )
			{
				_mode.RemoveOne( previousMode );
				_mode.AddOne( newMode );
			}
		}

		#endregion

		#region Xml

		internal override void Write( XmlWriter w, SharedDictionaryWriter dicWriter )
		{
			w.WriteStartElement( "ActualKeyLayout" );
			w.WriteAttributeString( "Mode", _mode.ToString() );
			w.WriteAttributeString( "X", XmlConvert.ToString( _x ) );
			w.WriteAttributeString( "Y", XmlConvert.ToString( _y ) );
			w.WriteAttributeString( "W", XmlConvert.ToString( _w ) );
			w.WriteAttributeString( "H", XmlConvert.ToString( _h ) );
			dicWriter.WritePluginData( w, this );
			w.WriteFullEndElement();
		}

		/// <summary>
		/// Reads the position and size of an ActualKeyLayout element (its Mode is read by the key layout).
		/// </summary>
		internal override bool Read( XmlReader r, SharedDictionaryReader dicReader )
		{
			SetProperties( XmlConvert.ToInt32( r.GetAttribute( "X" ) ), XmlConvert.ToInt32( r.GetAttribute( "Y" ) ),
				XmlConvert.ToInt32( r.GetAttribute( "W" ) ), XmlConvert.ToInt32( r.GetAttribute( "H" ) ) );
			r.ReadStartElement( "ActualKeyLayout" );
			dicReader.ReadPluginData( r, this );
			r.ReadEndElement();
			return true;
		}

		#endregion
	}
}
