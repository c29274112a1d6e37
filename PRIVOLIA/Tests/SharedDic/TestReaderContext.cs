/*
 * Gives the shared dictionary tests a reader context. It decides which plugin configurations to
 * skip, passes read infos through unchanged, and maps serialized type names to a fixed set of
 * types. The skip decision reads static fields, so the Default instance and any other instance
 * share the same settings for the whole test run.
 */
using System;
using System.Collections;

using PRIVOLIA.SharedDic;

using NUnit.Framework;

namespace PRIVOLIA.Tests.SharedDic
{
	public class TestReaderContext : ISharedDictionaryReaderContext,ISimpleTypeFinder
	{
		public static readonly Guid[] Runnables = { new Guid( "{9909C9C1-BFBF-4847-9BF5-145A04C13377}" ), new Guid( "{1B7096A3-7960-42f9-ADFC-FC318689B3DB}" ) };
		/// <summary>
		/// Plugin IDs whose configuration SkipPluginConfig reports as to be skipped.
		/// </summary>
		public static readonly Guid[] NotRunnables = { new Guid( "{AE67C94E-B7A4-4b9a-8443-61670FA7274A}" ), new Guid( "{6A0110FC-331E-47ad-862B-66EA6DC2FCB4}" ) };
		/// <summary>
		/// Static and writable: while it is true, SkipPluginConfig returns false for every ID, the
		/// NotRunnables included.
		/// </summary>
		public static bool IgnoreNotRunnables = false;

		public static ISharedDictionaryReaderContext Default = new TestReaderContext();
		
		/// <summary>
		/// With the flag false and p equal to the second NotRunnables entry, IndexOf returns 1 and
		/// the method returns true. For any ID outside the array, IndexOf returns -1 and the method
		/// returns false.
		/// </summary>
		public bool SkipPluginConfig( Guid p )
		{
			return !IgnoreNotRunnables && Array.IndexOf( NotRunnables, p ) >= 0;
		}

		/// <summary>
		/// Hands back the same info object, so no element read through this context is filtered.
		/// </summary>
		XmlReadElementObjectInfo ISharedDictionaryReaderContext.FilterInfo( object o, Guid pluginID, XmlReadElementObjectInfo info)
		{
			return info;
		}

		/// <summary>
		/// Matches by prefix up to the comma that ends the type name. That comma keeps
		/// "PRIVOLIA.Tests.SharedDic.XmlSerializableObjectAttributeOnly, ..." from matching the
		/// shorter XmlSerializableObject test. The order of the checks does not matter.
		/// </summary>
		Type ISimpleTypeFinder.ResolveType(string assemblyQualifiedName, bool throwOnError )
		{
			// The name matches below assume the test types live in PRIVOLIA.Tests.SharedDic; this fails
			// early if that namespace changes.
			Assert.IsTrue( typeof(TestEnumValues).AssemblyQualifiedName.StartsWith( "PRIVOLIA.Tests.SharedDic.TestEnumValues," ), "Namespace MUST BE PRIVOLIA.Tests.SharedDic (or this ISimpleTypeFinder.ResolveType implementation must be updated accordingly)." );
            if (assemblyQualifiedName.StartsWith("PRIVOLIA.Tests.SharedDic.SerializableObject,")) return typeof(SerializableObject);
            if (assemblyQualifiedName.StartsWith("System.Collections.ArrayList,")) return typeof(ArrayList);
			if( assemblyQualifiedName.StartsWith( "PRIVOLIA.Tests.SharedDic.XmlSerializableObject," ) ) return typeof(XmlSerializableObject);
			if( assemblyQualifiedName.StartsWith( "PRIVOLIA.Tests.SharedDic.XmlSerializableObjectAttributeOnly," ) ) return typeof(XmlSerializableObjectAttributeOnly);
			if( assemblyQualifiedName.StartsWith( "PRIVOLIA.Tests.SharedDic.TestEnumValues," ) ) return typeof(TestEnumValues);
			// Matches only the generic list whose element type is string. A list of any other
			// element type falls through to the unmapped case.
			if( assemblyQualifiedName.StartsWith( "System.Collections.Generic.List`1[[System.String," ) ) return typeof(System.Collections.Generic.List<string>);
			if( assemblyQualifiedName.StartsWith( "PRIVOLIA.Tests.SharedDic.BuggyXmlSerializableObject," ) ) return typeof(BuggyXmlSerializableObject);
            if( assemblyQualifiedName.StartsWith( "System.Drawing.Color," ) ) return typeof(System.Drawing.Color);
			// A name with no match either throws or yields null, depending on throwOnError.
			if( throwOnError ) throw new ApplicationException("No Type mapped in TestReaderContext.ResolveType().");
			return null;
		}
	}
}
