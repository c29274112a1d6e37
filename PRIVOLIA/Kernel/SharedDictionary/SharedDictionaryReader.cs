using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;

namespace PRIVOLIA.Kernel.SharedDictionary
{
    /// <summary>
    /// Reads a PluginData element written by <see cref="SharedDictionaryWriter"/> into a <see cref="SharedDictionary"/>.
    /// Plugins that the context skips keep their XML in the <see cref="SkippedFragments"/>.
    /// </summary>
    public class SharedDictionaryReader
    {
        SharedDictionary _dic;
        SkippedFragments _skipped;
        ISharedDictionaryReaderContext _ctx;

        /// <summary>
        /// Initializes a new <see cref="SharedDictionaryReader"/>.
        /// </summary>
        public SharedDictionaryReader( SharedDictionary dic, SkippedFragments skipped, ISharedDictionaryReaderContext ctx )
        {
            _dic = dic;
            _skipped = skipped;
            _ctx = ctx;
        }

        /// <summary>
        /// Gets a new <see cref="XmlReaderSettings"/> (whitespace and comments ignored) that callers may modify.
        /// </summary>
        public XmlReaderSettings StandardReaderSettings
        {
            get
            {
                XmlReaderSettings s = new XmlReaderSettings();
                s.IgnoreWhitespace = true;
                s.IgnoreComments = true;
                return s;
            }
        }

        /// <summary>
        /// Reads the PluginData element on which the reader is (does nothing when it is not on one)
        /// and leaves the reader on the node that follows it.
        /// </summary>
        public void ReadPluginData( XmlReader r, object o )
        {
            r.MoveToContent();
            if( r.NodeType != XmlNodeType.Element || r.Name != "PluginData" ) return;
            if( r.IsEmptyElement )
            {
                r.Read();
                return;
            }
            r.Read();
            while( r.MoveToContent() == XmlNodeType.Element )
            {
                if( r.Name == "Plugin" ) ReadPlugin( r, o );
                else r.Skip();
            }
            r.ReadEndElement();
        }

        void ReadPlugin( XmlReader r, object o )
        {
            Guid id = new Guid( r.GetAttribute( "Id" ) );
            if( _ctx.SkipPluginConfig( id ) )
            {
                _skipped.Store( o, id, r.ReadOuterXml() );
                return;
            }
            _skipped.Remove( o, id );
            if( r.IsEmptyElement )
            {
                r.Read();
                return;
            }
            r.Read();
            while( r.MoveToContent() == XmlNodeType.Element )
            {
                if( r.Name == "Data" ) ReadData( r, o, id );
                else r.Skip();
            }
            r.ReadEndElement();
        }

        void ReadData( XmlReader r, object o, Guid id )
        {
            XmlReadElementObjectInfo info = new XmlReadElementObjectInfo( r.GetAttribute( "Key" ), r.GetAttribute( "Type" ) );
            info = _ctx.FilterInfo( o, id, info );
            Type t = info != null ? ResolveType( info.AssemblyQualifiedName ) : null;
            if( t == null )
            {
                r.Skip();
                return;
            }
            object value;
            if( typeof( IXmlSerializable ).IsAssignableFrom( t ) )
            {
                IXmlSerializable x = (IXmlSerializable)Activator.CreateInstance( t, true );
                using( XmlReader sub = r.ReadSubtree() )
                {
                    sub.MoveToContent();
                    x.ReadXml( sub );
                }
                // The reader is on the end of the Data element (or on the empty Data element).
                r.Read();
                value = x;
            }
            else
            {
                string text = r.ReadElementContentAsString();
                if( t == typeof( string ) ) value = text;
                else if( t.IsEnum ) value = Enum.Parse( t, text );
                else if( t.IsPrimitive ) value = Convert.ChangeType( text, t, CultureInfo.InvariantCulture );
                else
                {
                    using( MemoryStream m = new MemoryStream( Convert.FromBase64String( text ) ) )
                    {
                        value = new BinaryFormatter().Deserialize( m );
                    }
                }
            }
            _dic.Add( o, id, info.Key, value );
        }

        Type ResolveType( string assemblyQualifiedName )
        {
            Type t = null;
            ISimpleTypeFinder finder = _ctx as ISimpleTypeFinder;
            if( finder != null ) t = finder.ResolveType( assemblyQualifiedName, false );
            if( t == null ) t = Type.GetType( assemblyQualifiedName, false );
            return t;
        }
    }
}
