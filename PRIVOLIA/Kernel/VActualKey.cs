using System;
using System.Collections.Generic;
using System.Xml;
using PRIVOLIA.Kernel.SharedDictionary;

namespace PRIVOLIA.Kernel
{
	/// <summary>
	/// A key as it is in one mode of its keyboard: its labels and the commands it sends.
	/// </summary>
	public class VActualKey : XmlContextSerializable, JALDATIX.Model.IActualKey
	{
		VKey			_key;
		VKeyboardMode	_mode;
		string			_downLabel;
		string			_upLabel;
		string			_description;
		List<string>	_onKeyDownCommands;
		List<string>	_onKeyUpCommands;

		internal VActualKey( VKey key, VKeyboardMode mode )
		{
			_key = key;
			_mode = mode;
			_downLabel = _upLabel = _description = String.Empty;
			_onKeyDownCommands = new List<string>();
			_onKeyUpCommands = new List<string>();
		}

		#region Navigation

		/// <summary>
		/// Gets the key of this actual key.
		/// </summary>
		public VKey VKey { get { return _key; } }

		/// <summary>
		/// Gets the zone of the key.
		/// </summary>
		public VKeyboardZone VKeyboardZone { get { return _key.Zone; } }

		/// <summary>
		/// Gets the keyboard of the key.
		/// </summary>
		public VKeyboard VKeyboard { get { return _key.VKeyboard; } }

		/// <summary>
		/// Gets the context of the key.
		/// </summary>
		public PRIVOLIAContext PRIVOLIAContext { get { return _key.PRIVOLIAContext; } }

		/// <summary>
		/// Gets the layout of this actual key in the current layout of the keyboard
		/// (the default one of the key layout when there is none for this mode).
		/// </summary>
		public VActualKeyLayout CurrentLayout
		{
			get
			{
				VKeyLayout kl = _key.CurrentLayout;
				return kl == null ? null : kl.Find( _mode );
			}
		}

		JALDATIX.Model.IActualKeyLayout JALDATIX.Model.IActualKey.CurrentLayout { get { return CurrentLayout; } }

		#endregion

		#region Properties

		/// <summary>
		/// Gets the mode of this actual key.
		/// </summary>
		public VKeyboardMode VMode { get { return _mode; } }

		/// <summary>
		/// Gets or sets the label shown when the key is down (never null).
		/// </summary>
		public string DownLabel
		{
			get { return _downLabel; }
			set { _downLabel = value ?? String.Empty; }
		}

		/// <summary>
		/// Gets or sets the label shown when the key is up (never null): the <see cref="DownLabel"/>
		/// when it is set to the empty string.
		/// </summary>
		public string UpLabel
		{
			get { return _upLabel.Length > 0 ? _upLabel : _downLabel; }
			set { _upLabel = value ?? String.Empty; }
		}

		/// <summary>
		/// Gets or sets the description (never null).
		/// </summary>
		public string Description
		{
			get { return _description; }
			set { _description = value ?? String.Empty; }
		}

		/// <summary>
		/// Gets or sets the commands sent when the key goes down (never null).
		/// </summary>
		public List<string> OnKeyDownCommands
		{
			get { return _onKeyDownCommands; }
			set { _onKeyDownCommands = value ?? new List<string>(); }
		}

		/// <summary>
		/// Gets or sets the commands sent when the key goes up (never null).
		/// </summary>
		public List<string> OnKeyUpCommands
		{
			get { return _onKeyUpCommands; }
			set { _onKeyUpCommands = value ?? new List<string>(); }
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
			w.WriteStartElement( "ActualKey" );
			w.WriteAttributeString( "Mode", _mode.ToString() );
			w.WriteAttributeString( "DownLabel", _downLabel );
			w.WriteAttributeString( "UpLabel", _upLabel );
			w.WriteAttributeString( "Description", _description );
			dicWriter.WritePluginData( w, this );
			foreach( string c in _onKeyDownCommands ) w.WriteElementString( "Down", c );
			foreach( string c in _onKeyUpCommands ) w.WriteElementString( "Up", c );
			w.WriteFullEndElement();
		}

		/// <summary>
		/// Reads the labels and commands of an ActualKey element (its Mode is read by the key).
		/// </summary>
		internal override bool Read( XmlReader r, SharedDictionaryReader dicReader )
		{
			DownLabel = r.GetAttribute( "DownLabel" );
			UpLabel = r.GetAttribute( "UpLabel" );
			Description = r.GetAttribute( "Description" );
			_onKeyDownCommands.Clear();
			_onKeyUpCommands.Clear();
			r.ReadStartElement( "ActualKey" );
			dicReader.ReadPluginData( r, this );
			while( r.IsStartElement( "Down" ) || r.IsStartElement( "Up" ) )
			{
				(r.Name == "Down" ? _onKeyDownCommands : _onKeyUpCommands).Add( r.ReadElementContentAsString() );
			}
			r.ReadEndElement();
			return true;
		}

		#endregion
	}
}
