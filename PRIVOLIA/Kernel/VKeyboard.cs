using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIVOLIA.Kernel.SharedDictionary;
using PRIVOLIA.Kernel.Common;
using CK.Core;
using System.Xml;

namespace PRIVOLIA.Kernel
{
	/// <summary>
	/// Virtual keyboard contains keys. Keys are eventually grouped in zones that helps managing
	/// keyboards by partition.
	/// </summary>
	public class VKeyboard : XmlContextSerializable, JALDATIX.Model.IKeyboard
	{
		List<String>						_modes;
		PRIVOLIA.Kernel.Common.IReadOnlyList<String>	_readOnlyModes;
		VKeyboardMode							_currentMode;
		IDictionary<string,VKeyboardZone>	_zones;
		VKeyboardZone						_defaultZone;
		string								_name;
		internal PRIVOLIAContext					Holder;
		public readonly VKeyboardLayoutCollection	Layouts;

		public VKeyboard()
            : this(String.Empty)
		{
		}

		public VKeyboard( String name )
		{
			_name = name;
			_currentMode = new VKeyboardMode();
			_modes = new List<string>();
			// The read-only view wraps _modes itself, so later AddMode/RemoveMode calls show
			// through Modes without rebuilding it.
			_readOnlyModes = new ReadOnlyListOnIList<string>( _modes );
			_zones = new Dictionary<string,VKeyboardZone>();
			// The default zone is keyed by the empty name and is created here so every keyboard
			// always has one; RemoveZone refuses to remove it.
			_defaultZone = new VKeyboardZone( this, "" );
			_zones.Add( "", _defaultZone );
			Layouts = new VKeyboardLayoutCollection( this );
		}

		public string Copy()
		{
            using (ContextElementWriter w = ContextElementWriter.Create(Holder, "VKeyboard"))
            {
                return w.WriteFlush(this);
            }
        }

		/// <summary>
		/// Reads the XML into this instance, merging into existing modes and zones rather than
		/// clearing them first. Any exception while reading returns false, leaving whatever was
		/// already read in place.
		/// </summary>
		public bool Paste( string xmlContent, PRIVOLIAContext ctx )
		{
			try
			{
                using (ContextElementReader r = ContextElementReader.Create(ctx, xmlContent))
                {
                    r.Read(this);
				}
			}
			catch ( Exception )
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Needs a non-null Holder both to pick a unique name and to serialize. Returns null when the
		/// paste fails, rather than a partly filled keyboard.
		/// </summary>
		public VKeyboard Clone()
		{
            VKeyboard newK = new VKeyboard(Holder.EnsureUniqueName(Name));
			if( !newK.Paste(Copy(), Holder) ) return null;
			// Paste reads this keyboard's name: the clone takes the unique one back.
			newK._name = Holder.EnsureUniqueName(Name);
			return newK;
		}

		public event VKeyboardModeAddedEventHandler			ModeAdded;
		public event VKeyboardModeRemovedEventHandler		ModeRemoved;
		public event VKeyboardModeRenamedEventHandler		ModeRenamed;
		public event VKeyboardModeEventHandler				CurrentModeChanging;
		public event VKeyboardModeEventHandler				CurrentModeChanged;
        /// <summary>
        /// Occurs after a new zone has been added.
        /// </summary>
		public event VKeyboardZoneEventHandler				ZoneAdded;
        /// <summary>
        /// Occurs after a zone has been removed.
        /// </summary>
		public event VKeyboardZoneEventHandler				ZoneRemoved;
		public event VKeyboardZoneEventHandler				ZoneRenamed;
		public event VKeyEventHandler						KeyAdded;
		public event VKeyEventHandler						KeyRemoved;
		public event VKeyMovedEventHandler					KeyMoved;
		public event VKeyPropertyEventHandler				KeyPropertyChanged;
		public event VKeyInteractionEventHandler			KeyUp;
		public event VKeyInteractionEventHandler			KeyDown;
		public event VKeyInteractionEventHandler			KeyPressed;
		public event VActualKeyEventHandler					ActualKeyAdded;
		public event VActualKeyEventHandler					ActualKeyRemoved;
		public event VActualKeyLayoutEventHandler			ActualKeyLayoutAdded;
		public event VActualKeyLayoutEventHandler			ActualKeyLayoutRemoved;
		public event VKeyboardLayoutEventHandler				LayoutAdded;
		public event VKeyboardLayoutEventHandler				LayoutRemoved;
		public event VKeyboardLayoutEventHandler				LayoutRenamed;
		public event VKeyboardLayoutSizeEventHandler			SizeChanged;
		public event VKeyboardEventHandler					CurrentLayoutChanged;

		internal void OnCurrentLayoutChanged( VKeyboardLayoutEventArgs e )
		{
			if( CurrentLayoutChanged != null ) CurrentLayoutChanged( this, e );
		}
		internal void OnLayoutAdded( VKeyboardLayoutEventArgs e )
		{
			if( LayoutAdded != null ) LayoutAdded( this, e );
		}
		internal void OnLayoutRemoved( VKeyboardLayoutEventArgs e )
		{
			if( LayoutRemoved != null ) LayoutRemoved( this, e );
		}
		internal void OnLayoutRenamed( VKeyboardLayoutEventArgs e )
		{
			if( LayoutRenamed != null ) LayoutRenamed( this, e );
		}

		internal void OnKeyUp( VKeyInteractionEventArgs e )
		{
			if( KeyUp != null ) KeyUp( this, e );
		}
		internal void OnKeyDown( VKeyInteractionEventArgs e )
		{
			if( KeyDown != null ) KeyDown( this, e );
		}
		internal void OnKeyPressed( VKeyInteractionEventArgs e )
		{
			if( KeyPressed != null ) KeyPressed( this, e );
		}

		/// <summary>
		/// Every layout zone with the key's zone name gets a slot inserted at the key's index
		/// before listeners hear of the key, so handlers see layouts already in step with the zone.
		/// </summary>
		internal void OnKeyAdded( VKey k )
		{
			VKeyboardLayoutZone lz;
			foreach( VKeyboardLayout l in Layouts )
			{
				lz = l.FindZone( k.Zone.Name );
				if( lz != null ) lz.InsertAt( k.Index );
			}
            VKeyEventArgs e = new VKeyEventArgs(this, k);
			if( KeyAdded != null ) KeyAdded( this, e );
		}

		/// <summary>
		/// Unlike OnKeyAdded, this assumes every layout has a zone of that name; a missing one
		/// throws on RemoveAt.
		/// </summary>
		internal void OnKeyRemoved( VKey k )
		{
			VKeyboardLayoutZone lz;
			foreach( VKeyboardLayout l in Layouts )
			{
				lz = l.FindZone( k.Zone.Name );
				lz.RemoveAt( k.Index );
			}
            VKeyEventArgs e = new VKeyEventArgs(this, k);
			if( KeyRemoved != null ) KeyRemoved( this, e );
		}
			
		/// <summary>
		/// The layout entry found at the old index is given the key's new index, so layouts follow
		/// the key without being rebuilt.
		/// </summary>
		internal void OnKeyMoved( VKey k, int prevIndex )
		{
			VKeyboardLayoutZone lz;
			foreach( VKeyboardLayout l in Layouts )
			{
				lz = l.FindZone( k.Zone.Name );
				lz[prevIndex].Index = k.Index;
			}
            VKeyMovedEventArgs e = new VKeyMovedEventArgs(this, k, prevIndex);
			if( KeyMoved != null ) KeyMoved( this, e );
		}

		/// <summary>
		/// Layouts store zones by name, so they are renamed here before ZoneRenamed fires.
		/// </summary>
		internal void OnZoneRenamed( string oldName, VKeyboardZone z )
		{
			foreach( VKeyboardLayout l in Layouts )
			{
				l.RenameZone( oldName, z.Name );
			}
            VKeyboardZoneEventArgs e = new VKeyboardZoneEventArgs(this, z);
			if( ZoneRenamed != null ) ZoneRenamed( this, e );
		}

		internal void OnSizeChanged( VKeyboardLayoutSizeEventArgs e )
		{
			if( SizeChanged != null ) SizeChanged( this, e );
		}

		public ICollection<VKeyboardZone>	Zones										{ get { return _zones.Values; } }
		public VKeyboardZone				DefaultZone										{ get { return _defaultZone; } }
		/// <summary>
		/// Finds a zone with the same name.
		/// Null if not found.
		/// </summary>
		/// <param name="name">Name of the required zone.</param>
		/// <returns>A the required zone or null ifrequired zone soes not exist.</returns>
		public VKeyboardZone FindZone( string name )
		{
			if( _zones.ContainsKey( name ) ) return _zones[name];
			return null;
		}

		/// <summary>
		/// Gets a zone by its name.
		/// If it doesn't exist, created it.
		/// </summary>
		/// <param name="name">Zone name to find or create.</param>
		/// <returns>The zone corresponding to the name.</returns>
		public VKeyboardZone FindOrCreateZone( string name )
		{
            VKeyboardZone z;
            name = VKeyboardZone.ValidZoneName(name);
            if (!_zones.TryGetValue(name, out z))
            {
                z = new VKeyboardZone(this, name);
                _zones.Add(name, z);
                OnZoneAdded(z);
            }
			return z;
		}

		/// <summary>
		/// Each layout zone is sized to the zone's current key count so layouts line up with a zone
		/// that already holds keys.
		/// </summary>
		internal void OnZoneAdded( VKeyboardZone z )
		{
			foreach( VKeyboardLayout l in Layouts )
			{
				VKeyboardLayoutZone lz = l.FindOrCreateZone( z.Name );
				lz.Count = z.Count;
			}
            VKeyboardZoneEventArgs e = new VKeyboardZoneEventArgs(this, z);
			if( ZoneAdded != null ) ZoneAdded( this, e );
		}
		internal void OnKeyPropertyChanged( VKeyPropertyEventArgs e )
		{
			if( KeyPropertyChanged != null ) KeyPropertyChanged( this, e );
		}
		internal void OnActualKeyAdded( VActualKeyEventArgs e )
		{
			if( ActualKeyAdded != null ) ActualKeyAdded( this, e );
		}

		/// <summary>
		/// Listeners are told first; the actual key's mode is then dropped from the matching layout
		/// zone, skipping layouts without that zone.
		/// </summary>
		internal void OnActualKeyRemoved( VActualKeyEventArgs e )
		{
			if( ActualKeyRemoved != null ) ActualKeyRemoved( this, e );
			foreach( VKeyboardLayout l in Layouts )
			{
				VKeyboardLayoutZone lz = l.FindZone(e.Key.Zone.Name);
				if( lz != null ) lz[e.Key.Index].Remove( e.ActualKey.VMode);
			}
		}

		internal void OnActualKeyLayoutAdded( VActualKeyLayoutEventArgs e )
		{
			if( ActualKeyLayoutAdded != null ) ActualKeyLayoutAdded( this, e );
		}

		internal void OnActualKeyLayoutRemoved( VActualKeyLayoutEventArgs e )
		{
			if( ActualKeyLayoutRemoved != null ) ActualKeyLayoutRemoved( this, e );
		}

		/// <summary>
		/// Removes a zone by its name.
		/// The zone itself is detached but not destroyed so that old references 
		/// to this zone are preserved.
		/// </summary>
		/// <param name="name">Name of the required zone.</param>
		/// <returns>The detached zone.</returns>
		public VKeyboardZone RemoveZone( string name )
		{
			if( name == "" ) throw new ApplicationException( "The Default Zone can not be removed." );
			VKeyboardZone z = FindZone( name );
			if( z != null )
			{
				// The zone is notified while still registered, then taken out of the map, and only
				// then are layouts and listeners told.
				z.OnRemove();
				_zones.Remove( name );
				OnZoneRemoved( z );
			}
			return z;
		}
		internal void OnZoneRemoved( VKeyboardZone z )
		{
			foreach( VKeyboardLayout l in Layouts ) l.RemoveZone( z.Name );
            VKeyboardZoneEventArgs e = new VKeyboardZoneEventArgs(this, z);
			if( ZoneRemoved != null ) ZoneRemoved( this, e );
		}
		void OnKeyPropertyChanged( object sender, VKeyPropertyEventArgs e )
		{
			if( KeyPropertyChanged != null ) KeyPropertyChanged( this, new VKeyPropertyEventArgs( e.Key, e.PropertyName ) );
		}
		/// <summary>
		/// Can not be called by public users, call zone.Rename instead.
		/// </summary>
		internal bool RenameZone( VKeyboardZone z, string newName )
		{
			Debug.Assert( newName != null && newName.Length > 0 
                && z.Name != newName && newName != "" && z.Name != "" );
			
			// When the new name is already taken, nothing changes and false is returned. Otherwise
			// the map key, the zone's own name and the layouts are updated in that order before
			// ZoneRenamed fires.
			if( !_zones.Keys.Contains( newName ) )
			{
				string oldName = z.Name;
				_zones.Remove( oldName );
				_zones.Add( newName, z );
				z.SetNewName( newName );
				OnZoneRenamed( oldName, z );
				return true;
			}
			return false;
		}

		internal String EnsureUniqueName( String newName )
		{
			return PRIVOLIAContext.EnsureUnique( newName, _zones.Keys );
		}



		public VKeyboardLayout	CurrentLayout								{ get { return Layouts.CurrentLayout; } set { Layouts.CurrentLayout = value;	} }
		JALDATIX.Model.IKeyboardLayout JALDATIX.Model.IKeyboard.CurrentLayout		{ get { return CurrentLayout; } }

		/// <summary>
		/// Gets the <see cref="PRIVOLIAContext"/> associated to this keyboard.
		/// </summary>
		public PRIVOLIAContext		Context										{ get { return Holder; } }
		/// <summary>
		/// Gets the <see cref="PRIVOLIAContext"/> associated to this keyboard.
		/// </summary>
		public PRIVOLIAContext		PRIVOLIAContext								{ get { return Holder; } }

		/// <summary>
		/// Gets the name of the Keyboard
		/// </summary>
		public String			Name										{ get { return _name; } }
		/// <summary>
		/// Renames this keyboard in the current <see cref="Context"/> or directly if it is
		/// not in a context.
		/// The <see cref="Context"/> will notify all listeners that this keyboard has been renamed.
		/// The new name is checked against the existing keyboard names in the Context.
		/// In all cases the the new keyboard name (kept trimmed) is returned.
		/// </summary>
		/// <param name="name">A new name for this keyboard.</param>
		/// <returns>The already used name. (May differ from the required one).</returns>
		public String Rename( String name )
		{
			if( name == null ) throw new ArgumentNullException();
			name = name.Trim();
			if( _name != name )
			{
				// The context gets _name by ref so it can store a different name than requested,
				// for example to keep names unique.
				if( Context != null ) Context.RenameKeyboard( this, ref _name, name );
				else _name = name;
			}
			return _name;
		}

		internal void RemoveConfig( PRIVOLIA.Kernel.SharedDictionary.SharedDictionary dic )
		{
			foreach( VKeyboardLayout l in Layouts ) l.RemoveConfig( dic );
			foreach( VKeyboardZone z in Zones ) z.RemoveConfig( dic );
			dic.Remove( this, true );
		}

		/// <summary>
		/// Gets the current keyboard mode.
		/// </summary>
		public VKeyboardMode			CurrentMode								{ get { return _currentMode; } }

		
		/// <summary>
		/// Gets the list of Modes, defined for this keyboard.
		/// </summary>
		public PRIVOLIA.Kernel.Common.IReadOnlyList<String>	Modes									{ get { return _readOnlyModes; } }

		public bool					AddMode( string oneMode )
		{
			// Null, empty and duplicate names return false without raising ModeAdded; a name
			// containing '+' throws, since '+' joins modes in SetCurrentMode.
			if( oneMode != null && oneMode.Length > 0 && _modes.IndexOf( oneMode ) < 0 )
			{
				if( oneMode.IndexOf( '+' ) >= 0 ) throw new ArgumentException( "Must not be a composite mode (i.e. contains +)", "oneMode" );
				_modes.Add( oneMode );
				if( ModeAdded != null ) ModeAdded( this, new VKeyboardModeAddedEventArgs( this, new VKeyboardMode( oneMode ) ) );
				return true;
			}
			return false;
		}

		public void RemoveMode( string oneMode )
		{
			// The empty mode is never removed. It is taken out of the current mode before zones
			// and listeners are told.
			if( _modes.Contains( oneMode ) && oneMode != String.Empty )
			{
				_currentMode.Remove( oneMode );
				_modes.Remove( oneMode );
                VKeyboardMode removedMode = new VKeyboardMode( oneMode );
				foreach( VKeyboardZone z in _zones.Values ) z.OnRemoveMode( removedMode );
				if( ModeRemoved != null ) ModeRemoved( this, new VKeyboardModeRemovedEventArgs( this, removedMode ) );
			}
		}

		/// <summary>
		/// Renames an existing mode with a different name. 
		/// </summary>
		public void				RenameMode( String previousMode, String newMode )
		{
			// The new name is added before keys and layouts are renamed and the old one removed
			// only afterwards, so the list never loses the mode midway. Does nothing when
			// previousMode is missing, newMode already exists or the two are equal.
			if( _modes.Contains( previousMode ) && !_modes.Contains( newMode ) && previousMode != newMode )
			{
				// As in AddMode, '+' joins modes in SetCurrentMode.
				if( newMode != null && newMode.IndexOf( '+' ) >= 0 ) throw new ArgumentException( "Must not be a composite mode (i.e. contains +)", "newMode" );
				_modes.Add( newMode );
				foreach( VKeyboardZone z in _zones.Values )
				{
					foreach( VKey k in z.Keys ) k.OnRenameMode( previousMode, newMode );
				}
				foreach( VKeyboardLayout l in Layouts )
				{
					foreach( VKeyboardLayoutZone z in l.Zones )
					{
						foreach( VKeyLayout v in z.KeyLayouts ) v.OnRenameMode( previousMode, newMode );
					}
				}
				_modes.Remove( previousMode );
				if( CurrentMode.HasMode( previousMode ) )
				{
					_currentMode.RemoveOne( previousMode );
					_currentMode.AddOne( newMode );
				}

				if( ModeRenamed != null ) ModeRenamed( this, new VKeyboardModeRenamedEventArgs( this, previousMode, newMode ) );
			}
		}

		public void				SetCurrentMode( String modes )
		{
			if( modes == null ) modes = string.Empty;
			// Unknown parts become empty strings instead of being dropped. For example, with only
			// "Shift" defined, "Shift+Foo" becomes "Shift+".
			string[] all = modes.Split( '+' );
			for( int i = 0; i < all.Length; ++i )
			{
				if( _modes.IndexOf( all[i] ) < 0 ) all[i] = String.Empty;
			}
			modes = string.Join( "+", all );
            VKeyboardMode newMode = new VKeyboardMode(modes);
            // Nothing fires when the resulting mode equals the current one.
            if (_currentMode != newMode)
            {
                VKeyboardModeEventArgs e = new VKeyboardModeEventArgs(this, _currentMode, newMode);
                // Keys are snapped with true before the mode is switched and with false after it;
                // the same args object carries the old and new mode to both events.
                FireModeChanging(e);
                _currentMode = newMode;
                FireModeChanged(e);
            }
        }

		void				FireModeChanged( VKeyboardModeEventArgs e )
		{
			if( CurrentModeChanged != null ) CurrentModeChanged( this, e );
			foreach( VKeyboardZone zone in Zones )
			{
				foreach( VKey k in zone.Keys )
				{
					k.Snap( false );
				}
			}
		}

		void				FireModeChanging( VKeyboardModeEventArgs e )
		{
			if( CurrentModeChanging != null ) CurrentModeChanging( this, e );
			foreach( VKeyboardZone zone in Zones )
			{
				foreach( VKey k in zone.Keys )
				{
					k.Snap( true );
				}
			}
		}

        internal override void Write(XmlWriter w, SharedDictionaryWriter dicWriter)
        {
            w.WriteStartElement("Keyboard");
            // Inside our root, we write ourself.
            w.WriteAttributeString("Name", Name);

            // Needs a non-null Context; a keyboard with no context throws here.
            if (Context.CurrentKeyboard == this)
            {
                w.WriteAttributeString("IsCurrent", "1");
            }

            w.WriteStartElement("Modes");
            w.WriteAttributeString("Current", _currentMode.ToString());
            foreach (string sMode in Modes) w.WriteElementString("Mode", sMode);
            w.WriteEndElement();

            // Plugin data.
            dicWriter.WritePluginData(w, this);

            w.WriteStartElement("Zones");
            // Default zone is the first one and is automatically created.
            foreach (VKeyboardZone z in Zones) z.Write(w, dicWriter);
            w.WriteFullEndElement();
            // VKeyboardLayoutCollection is responsible to create StartElement("Layouts"). 
            Layouts.Write(w, dicWriter);
            w.WriteEndElement();
        }

        /// <summary>
        /// Elements must come in the order Write produces: Modes, plugin data, Zones, then Layouts.
        /// Returns whether this keyboard was marked current.
        /// </summary>
        internal override bool Read(XmlReader r, SharedDictionaryReader dicReader)
        {
            Debug.Assert(r.Name == "Keyboard");
            _name = r.GetAttribute("Name");
            bool isCurrent = r.GetAttribute("IsCurrent") == "1";

            r.ReadToDescendant("Modes");
            // The current mode is only applied after layouts are read, because applying it snaps
            // every key, which the layouts must already be loaded for.
            String mode = r.GetAttribute("Current");
            if (!r.IsEmptyElement)
            {
                r.Read();
                while (r.IsStartElement("Mode"))
                {
                    AddMode(r.ReadElementContentAsString());
                }
                r.ReadEndElement();
            }
            else r.Read();

            // Plugin data.
            dicReader.ReadPluginData(r, this);

            r.ReadStartElement("Zones");
            // first MUST be the default zone.
            while (r.IsStartElement("Zone"))
            {
                VKeyboardZone z = FindOrCreateZone(r.GetAttribute("Name"));
                z.Read(r, dicReader);
            }
            r.ReadEndElement();
            Layouts.Read(r, dicReader);
            // Don't forget to set the current mode, now that the layouts have been read.
            r.MoveToContent();
            SetCurrentMode(mode);
            r.ReadEndElement();
            return isCurrent;
        }

		public override string ToString()
		{
			return Name;
		}
    }
}
