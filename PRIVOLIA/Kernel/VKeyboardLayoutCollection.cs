using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using PRIVOLIA.Kernel.SharedDictionary;

namespace PRIVOLIA.Kernel
{
	/// <summary>
	/// The layouts of a keyboard. It always holds the default layout (named "") which is the
	/// first current one.
	/// </summary>
	public class VKeyboardLayoutCollection : XmlContextSerializable, IEnumerable<VKeyboardLayout>
	{
		VKeyboard				_keyboard;
		List<VKeyboardLayout>	_layouts;
		VKeyboardLayout			_currentLayout;

		/// <summary>
		/// Occurs after a layout has been added.
		/// </summary>
		public event VKeyboardLayoutEventHandler LayoutAdded;
		/// <summary>
		/// Occurs before the name of a layout changes.
		/// </summary>
		public event VKeyboardLayoutEventHandler LayoutRenamed;
		/// <summary>
		/// Occurs after the current layout has changed.
		/// </summary>
		public event EventHandler CurrentLayoutChanged;

		internal VKeyboardLayoutCollection( VKeyboard kb )
		{
			_keyboard = kb;
			_layouts = new List<VKeyboardLayout>();
			_currentLayout = Add( new VKeyboardLayout() );
		}

		#region Navigation

		/// <summary>
		/// Gets the keyboard of these layouts.
		/// </summary>
		public VKeyboard VKeyboard { get { return _keyboard; } }

		/// <summary>
		/// Gets the context of the keyboard.
		/// </summary>
		public PRIVOLIAContext PRIVOLIAContext { get { return _keyboard.Context; } }

		#endregion

		#region Layouts

		/// <summary>
		/// Gets the number of layouts.
		/// </summary>
		public int Count { get { return _layouts.Count; } }

		/// <summary>
		/// Gets the layout with this name, null if there is none.
		/// </summary>
		public VKeyboardLayout this[string name]
		{
			get
			{
				foreach( VKeyboardLayout l in _layouts ) if( l.Name == name ) return l;
				return null;
			}
		}

		/// <summary>
		/// Gets or sets the current layout (one of this collection).
		/// </summary>
		public VKeyboardLayout CurrentLayout
		{
			get { return _currentLayout; }
			set
			{
				if( value != _currentLayout && _layouts.Contains( value ) )
				{
					_currentLayout = value;
					if( CurrentLayoutChanged != null ) CurrentLayoutChanged( this, EventArgs.Empty );
					_keyboard.OnCurrentLayoutChanged( new VKeyboardLayoutEventArgs( _keyboard, value ) );
				}
			}
		}

		/// <summary>
		/// Adds a layout (renamed if its name is already used) with a zone layout for each zone of
		/// the keyboard, and returns it.
		/// </summary>
		public VKeyboardLayout Add( VKeyboardLayout l )
		{
			l.SetName( PRIVOLIAContext.EnsureUnique( l.Name, Names ) );
			l.VKeyboard = _keyboard;
			_layouts.Add( l );
			foreach( VKeyboardZone z in _keyboard.Zones ) l.FindOrCreateZone( z.Name ).Count = z.Count;
			VKeyboardLayoutEventArgs e = new VKeyboardLayoutEventArgs( _keyboard, l );
			if( LayoutAdded != null ) LayoutAdded( this, e );
			_keyboard.OnLayoutAdded( e );
			return l;
		}

		/// <summary>
		/// Renames a layout: LayoutRenamed is raised while the layout still has its previous name,
		/// then name and the layout get newName, made unique among the layout names.
		/// </summary>
		public void RenameLayout( VKeyboardLayout l, ref string name, string newName )
		{
			List<string> names = Names;
			names.Remove( l.Name );
			newName = PRIVOLIAContext.EnsureUnique( newName, names );
			VKeyboardLayoutEventArgs e = new VKeyboardLayoutEventArgs( _keyboard, l );
			if( LayoutRenamed != null ) LayoutRenamed( this, e );
			_keyboard.OnLayoutRenamed( e );
			name = newName;
			l.SetName( newName );
		}

		List<string> Names
		{
			get { return _layouts.ConvertAll( delegate( VKeyboardLayout l ) { return l.Name; } ); }
		}

		public IEnumerator<VKeyboardLayout> GetEnumerator()
		{
			return _layouts.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _layouts.GetEnumerator();
		}

		#endregion

		#region Xml

		internal override void Write( XmlWriter w, SharedDictionaryWriter dicWriter )
		{
			w.WriteStartElement( "Layouts" );
			w.WriteAttributeString( "Current", _currentLayout.Name );
			foreach( VKeyboardLayout l in _layouts ) l.Write( w, dicWriter );
			w.WriteFullEndElement();
		}

		/// <summary>
		/// Reads a Layouts element: its layouts are read into the ones of the same name, added
		/// when missing.
		/// </summary>
		internal override bool Read( XmlReader r, SharedDictionaryReader dicReader )
		{
			r.MoveToContent();
			string current = r.GetAttribute( "Current" );
			r.ReadStartElement( "Layouts" );
			while( r.IsStartElement( "Layout" ) )
			{
				string name = r.GetAttribute( "Name" );
				(this[name] ?? Add( new VKeyboardLayout( name ) )).Read( r, dicReader );
			}
			r.ReadEndElement();
			CurrentLayout = this[current] ?? _currentLayout;
			return true;
		}

		#endregion
	}
}
