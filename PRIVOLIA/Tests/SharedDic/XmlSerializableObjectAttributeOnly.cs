/*
 * Test type for XML serialization that writes its single integer as a "Power" attribute on its own
 * element, with no child content, and parses it back on read.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PRIVOLIA.Tests.SharedDic
{
	internal class XmlSerializableObjectAttributeOnly : IXmlSerializable
	{
		public int Power;

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader r)
		{
			Power = Int32.Parse(r.GetAttribute( "Power" ));
		}

		void IXmlSerializable.WriteXml(XmlWriter w)
		{
			w.WriteAttributeString( "Power", Power.ToString() );
		}
	}
}
