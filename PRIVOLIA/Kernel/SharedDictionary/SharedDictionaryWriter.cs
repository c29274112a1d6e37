using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;

namespace PRIVOLIA.Kernel.SharedDictionary
{
    /// <summary>
    /// Writes the values of an object held by a <see cref="SharedDictionary"/> as a PluginData element,
    /// followed by the fragments that the reader skipped for that object.
    /// </summary>
    public class SharedDictionaryWriter
    {
        SharedDictionary _dic;
        SkippedFragments _skipped;

        /// <summary>
        /// Initializes a new <see cref="SharedDictionaryWriter"/>.
        /// </summary>
        public SharedDictionaryWriter( SharedDictionary dic, SkippedFragments skipped )
        {
            _dic = dic;
            _skipped = skipped;
        }

        /// <summary>
        /// Gets a new <see cref="XmlWriterSettings"/> (indented) that callers may modify.
        /// </summary>
        public XmlWriterSettings StandardWriterSettings
        {
            get
            {
                XmlWriterSettings s = new XmlWriterSettings();
                s.Indent = true;
                return s;
            }
        }

        /// <summary>
        /// Writes one PluginData element (empty when there is nothing) with one Plugin element per plugin
        /// that holds values for the object, then the skipped fragments of the object.
        /// </summary>
        public void WritePluginData( XmlWriter w, object o )
        {
            w.WriteStartElement( "PluginData" );
            foreach( FinalDictionary d in _dic.GetFinalDictionaries( o ) )
            {
                if( d.Count == 0 ) continue;
                w.WriteStartElement( "Plugin" );
                w.WriteAttributeString( "Id", d.PluginId.ToString() );
                foreach( KeyValuePair<string, object> e in d.Entries )
                {
                    if( e.Value != null ) WriteData( w, e.Key, e.Value );
                }
                w.WriteEndElement();
            }
            if( _skipped != null )
            {
                XmlReaderSettings rs = new XmlReaderSettings();
                rs.ConformanceLevel = ConformanceLevel.Fragment;
                foreach( string fragment in _skipped.GetFragments( o ) )
                {
                    using( XmlReader r = XmlReader.Create( new StringReader( fragment ), rs ) )
                    {
                        w.WriteNode( r, true );
                    }
                }
            }
            w.WriteEndElement();
        }

        void WriteData( XmlWriter w, string key, object value )
        {
            Type t = value.GetType();
            w.WriteStartElement( "Data" );
            w.WriteAttributeString( "Key", key );
            w.WriteAttributeString( "Type", t.AssemblyQualifiedName );
            if( value is string ) w.WriteString( (string)value );
            else if( t.IsEnum ) w.WriteString( value.ToString() );
            else if( value is double ) w.WriteString( ((double)value).ToString( "R", CultureInfo.InvariantCulture ) );
            else if( value is float ) w.WriteString( ((float)value).ToString( "R", CultureInfo.InvariantCulture ) );
            else if( t.IsPrimitive && value is IConvertible ) w.WriteString( Convert.ToString( value, CultureInfo.InvariantCulture ) );
            else if( value is IXmlSerializable ) ((IXmlSerializable)value).WriteXml( w );
            else
            {
                using( MemoryStream m = new MemoryStream() )
                {
                    new BinaryFormatter().Serialize( m, value );
                    byte[] bytes = m.ToArray();
                    w.WriteBase64( bytes, 0, bytes.Length );
                }
            }
            w.WriteEndElement();
        }
    }
}
