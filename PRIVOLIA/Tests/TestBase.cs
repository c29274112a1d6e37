using NUnit.Framework;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using PRIVOLIA.Kernel;

namespace PRIVOLIA.Tests
{
    /// <summary>
    /// Base for tests that need TestDir and PluginDir folders.
    /// </summary>
    public class TestBase
    {
        /// <summary>
        /// Both paths are filled lazily on first use by either property and then reused.
        /// </summary>
        static string _testFolder;
		
		static string _pluginFolder;

        /// <summary>
        /// Gets the full path of the Plugins directory (Just above Test)
        /// </summary>
		public static string PluginFolder
		{
			get 
			{ 
				// Whichever property is read first sets up both folders.
				if(_pluginFolder == null) InitalizePaths();
				return _pluginFolder;
			}
		}

        /// <summary>
        /// Gets the full path of the test folder that must be used for 
        /// any test files.
        /// </summary>
        public static string TestFolder
        {
            get 
            {
                if( _testFolder == null ) InitalizePaths();
                return _testFolder;
            }
        }

        private static void InitalizePaths()
        {
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            StringAssert.StartsWith("file:///", codeBase, "Code base must start with file:/// protocol.");
            codeBase = codeBase.Substring(8).Replace('/', Path.DirectorySeparatorChar);
            
            // The plugin folder is the folder that holds the test assembly itself.
            codeBase = Path.GetDirectoryName(codeBase);
            _pluginFolder = codeBase;

            _testFolder = Path.Combine(codeBase, "TestDir");
            // Any existing TestDir is deleted with its contents and created again, so each run
            // starts with no files left from a previous one.
            if (Directory.Exists(_testFolder)) Directory.Delete(_testFolder, true);
            Directory.CreateDirectory(_testFolder);
        }

        /// <summary>
        /// Return a serialize object in a string
        /// </summary>
        /// <param name="o">the object to serialize</param>
        /// <returns>the string representation of the serialized object</returns>
        public static string GetSerialString(ISerializable o)
        {            
            // The stream is disposed after its bytes are copied out by ToArray, so the Base64 text
            // does not depend on the stream staying open.
            using (MemoryStream s = new MemoryStream())
            {
                BinaryFormatter b = new BinaryFormatter();
                b.Serialize(s, o);                
                return Convert.ToBase64String(s.ToArray());
            }
        }

        /// <summary>
        /// Create a Keyboard for the TestFixture of the xml readers and writers of the PRIVOLIAContext.
        /// </summary>
        /// <returns>the initialized Context</returns>
        public static PRIVOLIAContext GetBasicContext()
        {
            //----Create Base context
            PRIVOLIAContext result = new PRIVOLIAContext();
            //----Create 2 Keyboard
            VKeyboard kbd1 = new VKeyboard("VKeyboard");
            VKeyboard kbd2 = new VKeyboard("VKeyboard2");

            //----Create 2 layout in each keyboard
            kbd1.Layouts.Add(new VKeyboardLayout("KeyboardLayout"));
            kbd1.Layouts.Add(new VKeyboardLayout("KeyboardLayout2"));

            kbd2.Layouts.Add(new VKeyboardLayout("KeyboardLayout"));
            kbd2.Layouts.Add(new VKeyboardLayout("KeyboardLayout2"));

            //----Create 3 mods in each keyboard
            kbd1.AddMode("Mode");
            kbd1.AddMode("Mode1");
            kbd1.AddMode("Mode2");

            kbd2.AddMode("Mode");
            kbd2.AddMode("Mode1");
            kbd2.AddMode("Mode2");

            //----Add 2 keyboards
            result.Add(kbd1);
            result.Add(kbd2);

            //----Create 3 zones in keyboard 1
            VKeyboardZone zone11 = kbd1.FindOrCreateZone("Zone");
            VKeyboardZone zone12 = kbd1.FindOrCreateZone("Zone1");
            VKeyboardZone zone13 = kbd1.FindOrCreateZone("Zone2");

            //----Create 2 zone in keyboard 2
            VKeyboardZone zone21 = kbd2.FindOrCreateZone("Zone21");
            VKeyboardZone zone22 = kbd2.FindOrCreateZone("Zone22");

            //----Create 5 Keys in each zones

            for (int i = 0; i < 5; i++)
            {
                VKey k;
                //--Create a key in zone 11 and associate it to the mode (that also contain actualkey)
                k = new VKey();
                // The key added to the zone is a new VKey, not k, so the modes given to k never
                // reach the zones and each zone just gets five plain keys.
                zone11.Add(new VKey());
                k.FindOrCreate(new VKeyboardMode("Mode"));

                //--Create a key in zone 12 and associate it to the mode (that also contain actualkey)
                k = new VKey();
                zone12.Add(new VKey());
                k.FindOrCreate(new VKeyboardMode("Mode1"));

                //--Create the keys in zone 13 and associate it to the mode (that also contain actualkey)
                k = new VKey();
                zone13.Add(new VKey());
                k.FindOrCreate(new VKeyboardMode("Mode2"));
                
                //--Create keys in zone 21
                k = new VKey();
                zone21.Add(new VKey());
                k.FindOrCreate(new VKeyboardMode("Mode1"));
                // Mode21 is never added to keyboard 2.
                k.FindOrCreate(new VKeyboardMode("Mode21"));

                //--Create keys in zone 22
                k = new VKey();
                zone22.Add(new VKey());
                k.FindOrCreate(new VKeyboardMode("Mode"));
            }

            return result;
        }

        public static void IsBasicContextStructure(PRIVOLIAContext ctx)
        {
        }



    }

}
