using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using CK.Core;
using PRIVOLIA.Kernel.SharedDictionary;

namespace PRIVOLIA.Kernel
{
	/// <summary>
	/// The context of the keyboard model: holds the keyboards, one of them being the current one,
	/// and saves or loads them (with the plugin configuration of every object) as XML.
	/// </summary>
	public class PRIVOLIAContext : JALDATIX.Kernel.Context, IEnumerable<VKeyboard>
	{
		List<VKeyboard>		_keyboards;
		IReadOnlyList<VKeyboard>	_readOnlyKeyboards;
		VKeyboard			_currentKeyboard;
		internal SkippedFragments	_skippedFragments;

		/// <summary>
		/// Occurs after a keyboard has been added.
		/// </summary>
		public event VKeyboardEventHandler KeyboardAdded;
		/// <summary>
		/// Occurs after a keyboard has been removed.
		/// </summary>
		public event VKeyboardEventHandler KeyboardRemoved;
		/// <summary>
		/// Occurs after a keyboard has been renamed.
		/// </summary>
		public event VKeyboardEventHandler KeyboardRenamed;

		#region Constructor

		/// <summary>
		/// Creates an empty context.
		/// </summary>
		public PRIVOLIAContext()
		{
			_keyboards = new List<VKeyboard>();
			_readOnlyKeyboards = new ReadOnlyListOnIList<VKeyboard>( _keyboards );
			_skippedFragments = new SkippedFragments();
			SharedDic.Updated += OnSharedDicUpdated;
		}

		#endregion

		#region Keyboards

		/// <summary>
		/// Gets the keyboards of this context.
		/// </summary>
		public IReadOnlyList<VKeyboard> Keyboards { get { return _readOnlyKeyboards; } }

		/// <summary>
		/// Gets the keyboard with this name, null if there is none.
		/// </summary>
		public VKeyboard this[string name]
		{
			get
			{
				foreach( VKeyboard k in _keyboards ) if( k.Name == name ) return k;
				return null;
			}
		}

		/// <summary>
		/// Gets or sets the current keyboard. The first keyboard added becomes the current one.
		/// </summary>
		public VKeyboard CurrentKeyboard
		{
			get { return _currentKeyboard; }
			set { _currentKeyboard = value; }
		}

		/// <summary>
		/// Adds a keyboard (renamed if its name is already used) and returns it.
		/// </summary>
		public VKeyboard Add( VKeyboard k )
		{
			if( this[k.Name] != null ) k.Rename( EnsureUniqueName( k.Name ) );
			k.Holder = this;
			_keyboards.Add( k );
			if( _currentKeyboard == null ) _currentKeyboard = k;
			if( KeyboardAdded != null ) KeyboardAdded( this, new VKeyboardEventArgs( k ) );
			return k;
		}

		/// <summary>
		/// Removes the keyboard with this name and its plugin configuration.
		/// Returns the removed keyboard, null if there is none.
		/// </summary>
		public VKeyboard Remove( string name )
		{
			VKeyboard k = this[name];
			if( k != null )
			{
				_keyboards.Remove( k );
				if( _currentKeyboard == k ) _currentKeyboard = _keyboards.Count > 0 ? _keyboards[0] : null;
				if( KeyboardRemoved != null ) KeyboardRemoved( this, new VKeyboardEventArgs( k ) );
				k.RemoveConfig( SharedDic );
				k.Holder = null;
			}
			return k;
		}

		/// <summary>
		/// Called by <see cref="VKeyboard.Rename"/>: sets name to newName, made unique among the
		/// keyboard names, then raises <see cref="KeyboardRenamed"/>.
		/// </summary>
		public void RenameKeyboard( VKeyboard k, ref string name, string newName )
		{
			name = EnsureUniqueName( newName );
			if( KeyboardRenamed != null ) KeyboardRenamed( this, new VKeyboardEventArgs( k ) );
		}

		/// <summary>
		/// Returns a keyboard name based on name that no keyboard of this context has.
		/// </summary>
		public string EnsureUniqueName( string name )
		{
			List<string> names = new List<string>();
			foreach( VKeyboard k in _keyboards ) names.Add( k.Name );
			return EnsureUnique( name, names );
		}

		/// <summary>
		/// Returns name if it is not in existing, otherwise name followed by the smallest number
		/// that makes it so.
		/// </summary>
		public static string EnsureUnique( string name, ICollection<string> existing )
		{
			string result = name;
			for( int i = 1; existing.Contains( result ); ++i ) result = name + i.ToString();
			return result;
		}

		/// <summary>
		/// Gets the shared dictionary that holds the plugin configuration of the model objects.
		/// </summary>
		internal PRIVOLIA.Kernel.SharedDictionary.SharedDictionary SharedDic
		{
			get { return _pluginManager.ConfigManager.SharedDictionary; }
		}

		public IEnumerator<VKeyboard> GetEnumerator()
		{
			return _keyboards.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _keyboards.GetEnumerator();
		}

		#endregion

		#region Xml

		/// <summary>
		/// Gets a new stream on the default context (an embedded resource).
		/// </summary>
		public Stream DefaultXmlStream
		{
			get { return typeof( PRIVOLIAContext ).Assembly.GetManifestResourceStream( "PRIVOLIA.Kernel.DefaultContext.xml" ); }
		}

		/// <summary>
		/// Replaces the keyboards of this context by the ones of the default context.
		/// </summary>
		public void LoadDefaultXml()
		{
			using( Stream s = DefaultXmlStream ) Load( s );
		}

		/// <summary>
		/// Replaces the keyboards and the plugin data of this context by the ones saved in the file.
		/// Configuration of plugins that can not run is kept aside and saved back by <see cref="ContextSave"/>.
		/// </summary>
		public void ContextLoad( string path )
		{
			using( Stream s = File.OpenRead( path ) ) Load( s );
		}

		void Load( Stream s )
		{
			SharedDic.Remove( this, true );
			_skippedFragments = new SkippedFragments();
			SharedDictionaryReader dicReader = new SharedDictionaryReader( SharedDic, _skippedFragments, _pluginManager.PluginInfoLayer );
			using( XmlReader r = XmlReader.Create( s, dicReader.StandardReaderSettings ) ) Read( r, dicReader );
		}

		/// <summary>
		/// A value set for (object, plugin) replaces the fragment that was skipped for it.
		/// </summary>
		void OnSharedDicUpdated( object sender, JALDATIX.Kernel.Config.ConfigChangedEventArgs e )
		{
			_skippedFragments.Remove( e.Entry.Obj, e.Entry.PluginId );
		}

		/// <summary>
		/// Saves the keyboards of this context and the plugin configuration of every object.
		/// </summary>
		public void ContextSave( string path )
		{
			SharedDictionaryWriter dicWriter = new SharedDictionaryWriter( SharedDic, _skippedFragments );
			using( XmlWriter w = XmlWriter.Create( path, dicWriter.StandardWriterSettings ) )
			{
				w.WriteStartElement( "PRIVOLIAContext" );
				dicWriter.WritePluginData( w, this );
				w.WriteStartElement( "Keyboards" );
				foreach( VKeyboard k in _keyboards ) k.Write( w, dicWriter );
				w.WriteFullEndElement();
				w.WriteEndElement();
			}
		}

		/// <summary>
		/// Removes the keyboards of this context, then reads the context element: its plugin data
		/// and its keyboards.
		/// </summary>
		internal void Read( XmlReader r, SharedDictionaryReader dicReader )
		{
			foreach( VKeyboard k in _keyboards.ToArray() ) Remove( k.Name );
			r.MoveToContent();
			r.ReadStartElement( "PRIVOLIAContext" );
			dicReader.ReadPluginData( r, this );
			r.ReadStartElement( "Keyboards" );
			VKeyboard current = null;
			while( r.IsStartElement( "Keyboard" ) )
			{
				VKeyboard k = new VKeyboard();
				if( k.Read( r, dicReader ) ) current = k;
				Add( k );
			}
			r.ReadEndElement();
			r.ReadEndElement();
			if( current != null ) _currentKeyboard = current;
		}

		#endregion
	}
}
