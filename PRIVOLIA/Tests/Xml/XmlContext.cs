/*
 * Round-trips a keyboard context and plugin configuration through XML files in the test folder.
 * Each test starts from the context built by GetBasicContext. It stores values in the plugin
 * shared dictionary, keyed by an owning object, a plugin id and a name. It then writes them with
 * ContextSave or SharedDictionaryWriter and reads them back. The fixture itself is the reader
 * context, allowing every plugin's config and passing element info through unchanged. It is also
 * the type finder that maps serialized type names to Bitmap, Color or ArrayList.
 */
using NUnit.Framework;
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PRIVOLIA;
using PRIVOLIA.Kernel;
using PRIVOLIA.Kernel.SharedDictionary;
namespace PRIVOLIA.Tests.Xml
{

    /// <summary>
    /// Inherits TestBase for TestFolder, GetBasicContext and IsBasicContextStructure.
    /// </summary>
    [TestFixture]
    public class XmlContext : TestBase, ISharedDictionaryReaderContext, ISimpleTypeFinder
    {
        PRIVOLIA.Kernel.PRIVOLIAContext _ctx;

        string GetTestFilePath(string name)
        {
            // Builds a path inside TestFolder; for example, the name ContextXML gives
            // PRIVOLIATests.XmlContext.ContextXML.xml there. The first use of TestFolder recreates
            // that folder empty.
            return Path.Combine(TestFolder, "PRIVOLIATests.XmlContext." + name + ".xml");
        }

        [SetUp]
        public void Init()
        {
            // Each test gets a fresh basic context, because WriteReadPluginData replaces _ctx
            // during a test.
            _ctx = TestBase.GetBasicContext();
        }

        [Test]
        public void BasicContextXmlReadWrite()
        {
            string p = GetTestFilePath("ContextXML");
            
            
            // Saves and then reloads the same file, so the context read back is the one just
            // written.
            _ctx.ContextSave(p);
            _ctx.ContextLoad(p);
          
            //Reading the default xml file            
            XmlReader First = XmlReader.Create(_ctx.DefaultXmlStream, new XmlReaderSettings { CloseInput = true });

            //Reading the new xml file
            XmlReader Second = XmlReader.Create(p);

            //Validating loaded object
            IsBasicContextStructure(_ctx);
            // First was created with CloseInput set, so closing it also closes DefaultXmlStream.
            First.Close();
            Second.Close();
        }


        [Test]
        public void ContextXmlReadWriteWithConfig()
        {
            string p = GetTestFilePath("ContextXMLWithConfig");
            // The same bitmap object is stored under two names, Bitmap and Img, for each plugin
            // id.
            Bitmap img = new Bitmap(100, 100);
            // A list of two ExObj values, stored alongside the Color and the bitmaps as the fourth
            // entry per plugin id.
            ArrayList lexO = new ArrayList();
            lexO.Add(new ExObj(2, "toto1"));
            lexO.Add(new ExObj(5, "toto2"));

            /* Writing Config
            */

            //for _pluginManager
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
                _ctx, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"),
                "Struct", Color.Red);
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
                _ctx, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"),
                "Bitmap", (object)img);
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
                _ctx, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"),
                "Img", (object)img);
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
                _ctx, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"),
                "List", lexO);

            // The same four entries are repeated under a second plugin id, so both ids must come
            // back independently.
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
                _ctx, new Guid("{8596F625-8AC4-4775-9849-66972FB9E3DD}"),
                "Struct", Color.Red);
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
                _ctx, new Guid("{8596F625-8AC4-4775-9849-66972FB9E3DD}"),
                "Bitmap", (object)img);
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
                _ctx, new Guid("{8596F625-8AC4-4775-9849-66972FB9E3DD}"),
                "Img", (object)img);
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
                _ctx, new Guid("{8596F625-8AC4-4775-9849-66972FB9E3DD}"),
                "List", lexO);


            // After this call _ctx is a different context, rebuilt from the default XML and filled
            // from the file.
            WriteReadPluginData(p);

            /* Validating Config
            */


            SharedDictionary c = _ctx._pluginManager.ConfigManager.SharedDictionary;

            // Four entries were written per plugin id, Struct, Bitmap, Img and List, so each final
            // dictionary must hold 4 after the round trip.
            Assert.IsTrue(c.GetFinalDictionary(_ctx, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}")).Count == 4, "All Config object are not loaded");
            Assert.IsTrue(c.GetFinalDictionary(_ctx, new Guid("{8596F625-8AC4-4775-9849-66972FB9E3DD}")).Count == 4, "All Config object are not loaded");

            FinalDictionary t = c.GetFinalDictionary(_ctx, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"));


        }

        [Test]
        public void ContextXMLReadWriteWithAllConfig()
        {
            string p = GetTestFilePath("ContextXMLWithAllConfig");
            // One locale string and one color are attached to each of ten objects, from the
            // context down to a single key layout, all under one plugin id.
            string Locale = "FR_fr";

            //current keyboard, layout and the zones
            VKeyboard Kbd = _ctx.CurrentKeyboard;

            // Relies on the current keyboard having a zone named Zone with at least one key, since
            // all the key-level objects below come from zone[0].
            VKeyboardZone zone = Kbd.FindZone("Zone");
            VKey k = zone[0];
            VActualKey ak = k.Current;
            VActualKeyLayout akl = ak.CurrentLayout;
            

            VKeyboardLayout layout = Kbd.CurrentLayout;
            VKeyboardLayoutZone layoutZone = layout.FindZone("Zone");
            // The layout zone found under the empty name is configured separately from the named
            // zone.
            VKeyboardLayoutZone DefaultLayoutZone = layout.FindZone("");
            VKeyLayout kl = layoutZone[0];

            /* Writing Config
            */

            //for _pluginManager
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
                _ctx, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Locale", Locale);

            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               _ctx, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Color", Color.White);

            //for Keyboard
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
                Kbd, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Locale", Locale);

            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               Kbd, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Color", Color.White);

            //for Zone
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
                zone, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Locale", Locale);

            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               zone, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Color", Color.White);

            //for Key
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
                k, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Locale", Locale);

            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               k, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Color", Color.White);

            //for ActualKey
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
                ak, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Locale", Locale);

            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               ak, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Color", Color.White);

            //for ActualKeyLayout
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               akl, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Locale", Locale);

            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               akl, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Color", Color.White);

            //for KeyboardLayout
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               layout, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Locale", Locale);

            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               layout, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Color", Color.White);


            //for layoutZone
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               layoutZone, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Locale", Locale);

            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               layoutZone, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Color", Color.White);

            //for DefaultLayoutZone
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               DefaultLayoutZone, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Locale", Locale);

            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               DefaultLayoutZone, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Color", Color.White);

            //for keyLayout
            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               kl, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Locale", Locale);

            _ctx._pluginManager.ConfigManager.SharedDictionary.Add(
               kl, new Guid("{0924ADC6-BB44-4a8d-90C1-B4CDF253F3B9}"), "Color", Color.White);




            // Saves and reloads the context before the file is read a second time below.
            _ctx.ContextSave(p);
            _ctx.ContextLoad(p);


            // A second read of the same file goes into an independent SharedDictionary, with this
            // fixture as reader context and type finder, rather than into the plugin manager's own
            // dictionary.
            SharedDictionary sharedDic = new SharedDictionary();
            SkippedFragments skipFrags = new SkippedFragments();
            SharedDictionaryReader sharedDicReader = new SharedDictionaryReader(sharedDic, skipFrags, this);
            // The reader uses the settings the shared dictionary reader supplies and is disposed
            // by the using block.
            using (XmlReader reader = XmlReader.Create(p, sharedDicReader.StandardReaderSettings))
            {
                _ctx.Read(reader, sharedDicReader);
            }

        }

        /// <summary>
        /// Check twice xml files, comparing each nodes of the two files.
        /// </summary>
        /// <param name="First">XmlReader of the first file</param>
        /// <param name="Second">XmlReader of the second file</param>
        public void CompareXmlStructure(XmlReader First, XmlReader Second)
        {
            // Advances both readers in lockstep and requires node names and values to match at
            // every step.
            while ((!First.EOF) && (!Second.EOF))
            {
                First.Read();
                Second.Read();
                Assert.AreEqual(First.Name, Second.Name, "Nodes names are not equal");
                Assert.AreEqual(First.Value, Second.Value, "Nodes contents are not equal");
            }
            // The loop stops when either reader reaches the end, so this fails if one file has
            // more nodes than the other.
            Assert.IsTrue((First.EOF) && (Second.EOF));
        }

        public void WriteReadPluginData(string path)
        {
            // One SkippedFragments instance is handed to both the writer and the reader below.
            SkippedFragments skipFrags = new SkippedFragments();
            using (XmlWriter w = XmlWriter.Create(path))
            {
                SharedDictionaryWriter sharedDotWriter = new SharedDictionaryWriter(_ctx._pluginManager.ConfigManager.SharedDictionary, skipFrags);
                // Writes the plugin data of the current context; the using block flushes and
                // closes the file before it is reopened for reading.
                sharedDotWriter.WritePluginData(w, this._ctx);
            }

            // Replaces _ctx with a new context, so the values read back cannot come from the
            // dictionary that was written.
            _ctx = new PRIVOLIAContext();
            _ctx.LoadDefaultXml();
            SharedDictionaryReader dotReader = new SharedDictionaryReader(_ctx._pluginManager.ConfigManager.SharedDictionary, skipFrags, this);

            using (XmlReader r = XmlReader.Create(path, dotReader.StandardReaderSettings))
            {
                // IsStartElement moves the reader to its first content node; its result is not
                // checked.
                r.IsStartElement("PluginData");
                dotReader.ReadPluginData(r, this._ctx);
            }
        }

        #region ISharedDictionaryReaderContext Members

        /// <summary>
        /// Returning false keeps every plugin's configuration in the read.
        /// </summary>
        public bool SkipPluginConfig(System.Guid p)
        {
            return false;
        }

        /// <summary>
        /// Passes the element info through unchanged for every object and plugin.
        /// </summary>
        public XmlReadElementObjectInfo FilterInfo( object o, Guid pluginID, XmlReadElementObjectInfo info )
        {
            return info;
        }
        #endregion

        #region ISimpleTypeFinder Members

        /// <summary>
        /// Matches by substring of the assembly-qualified name, checked in order, so a name
        /// containing Bitmap yields Bitmap before Color or ArrayList are tried. Any other name
        /// throws ApplicationException when throwOnError is true and returns null otherwise.
        /// </summary>
        public Type ResolveType(string assemblyQualifiedName, bool throwOnError)
        {
            if (assemblyQualifiedName.IndexOf("Bitmap") >= 0)
            {
                return typeof(Bitmap);
            }
            else if (assemblyQualifiedName.IndexOf("System.Drawing.Color") >= 0)
            {
                return typeof(System.Drawing.Color);
            }
            else if (assemblyQualifiedName.IndexOf("ArrayList") >= 0)
            {
                return typeof(ArrayList);
            }

            if (throwOnError) throw new ApplicationException("No Type");
            return null;
        }



        #endregion
    }

    /// <summary>
    /// A small serializable value holding an int and a string, used as the list items in the shared
    /// dictionary test.
    /// </summary>
    [Serializable]

    public class ExObj
    {
        int _value;
        string _strValue;

        public ExObj(int val, string strValue)
        {
            _value = val;
            _strValue = strValue;
        }

        public int Lol
        {
            get { return _value; }
            set { _value = value; }
        }
        
        public string str
        {
            get { return _strValue; }
            set { _strValue = value; }
        }
    }
}
