/*
 * Runs NUnit tests on the keyboard model: a save and load round trip, plugin data kept when no
 * plugin reads it, renaming a mode, the event order of a key press, finding a zone by name and
 * ending an element reader. The file tests start from TestBase.GetBasicContext, and the others
 * build a PRIVOLIAContext holding a single keyboard. Saved files go to TestBase.TestFolder under
 * names that FilePath builds, and a second context loads them back so that only what reached the
 * file is checked.
 */
using System;
using System.IO;
using System.Collections.Generic;
using NUnit.Framework;
using PRIVOLIA.Kernel;

namespace PRIVOLIA.Tests.Kernel
{
    [TestFixture]
    public class TestModelJobs
    {
        static string FilePath( string name )
        {
            // For the name "SaveLoad" the path is "PRIVOLIATests.TestModelJobs.SaveLoad.xml"
            // inside TestBase.TestFolder.
            return Path.Combine( TestBase.TestFolder, "PRIVOLIATests.TestModelJobs." + name + ".xml" );
        }

        [Test]
        public void SaveThenLoadKeepsTheModel()
        {
            PRIVOLIAContext ctx = TestBase.GetBasicContext();
            VKeyboard kb = ctx["VKeyboard2"];
            ctx.CurrentKeyboard = kb;
            kb.SetCurrentMode( "Mode1" );
            VKey k = kb.FindZone( "Zone21" )[1];
            // The key is created under "Mode+Mode1" and looked up at 476 under "Mode1+Mode", so
            // the test expects a combined mode to match in either order.
            VActualKey ak = k.FindOrCreate( new VKeyboardMode( "Mode+Mode1" ) );
            ak.DownLabel = "Down";
            ak.UpLabel = "Up";
            ak.OnKeyDownCommands.Add( "cmd1" );
            ak.OnKeyUpCommands.Add( "cmd2" );
            // These four numbers come back as X, Y, W and H on the same key's layout in
            // "KeyboardLayout" after reloading.
            kb.Layouts["KeyboardLayout"].FindZone( "Zone21" )[1].FindOrCreate( new VKeyboardMode( "Mode1+Mode" ) ).SetProperties( 1, 2, 3, 4 );

            string p = FilePath( "SaveLoad" );
            ctx.ContextSave( p );
            PRIVOLIAContext ctx2 = new PRIVOLIAContext();
            // ctx2 starts empty, so everything asserted next must have come through the saved
            // file.
            ctx2.ContextLoad( p );

            // The counts below describe the basic context together with this test's changes, and
            // they must move whenever that context changes.
            Assert.IsTrue( ctx2.Keyboards.Count == 2 && ctx2.CurrentKeyboard.Name == "VKeyboard2" );
            VKeyboard kb2 = ctx2.CurrentKeyboard;
            Assert.IsTrue( kb2.Modes.Count == 3 && kb2.CurrentMode == new VKeyboardMode( "Mode1" ) );
            Assert.IsTrue( kb2.Zones.Count == 3 && kb2.FindZone( "Zone21" ).Count == 5 );
            VActualKey ak2 = kb2.FindZone( "Zone21" )[1].Find( new VKeyboardMode( "Mode1+Mode" ) );
            Assert.IsTrue( ak2.DownLabel == "Down" && ak2.UpLabel == "Up" );
            Assert.IsTrue( ak2.OnKeyDownCommands[0] == "cmd1" && ak2.OnKeyUpCommands[0] == "cmd2" );
            // This also checks a keyboard other than the current one, "VKeyboard", and its layout
            // "KeyboardLayout2".
            Assert.IsTrue( kb2.Layouts.Count == 3 && ctx2["VKeyboard"].Layouts["KeyboardLayout2"] != null );
            VActualKeyLayout akl = kb2.Layouts["KeyboardLayout"].FindZone( "Zone21" )[1].Find( new VKeyboardMode( "Mode+Mode1" ) );
            Assert.IsTrue( akl.X == 1 && akl.Y == 2 && akl.W == 3 && akl.H == 4 );
        }

        [Test]
        public void SkippedPluginDataIsSavedBack()
        {
            PRIVOLIAContext ctx = TestBase.GetBasicContext();
            Guid plugin = new Guid( "{6C1B3A52-2E0D-4B7A-9E0F-3F2C1D4B5A69}" );
            // The entry is keyed by the first key of zone "Zone", the plugin id, and the name
            // "Skipped".
            ctx._pluginManager.ConfigManager.SharedDictionary.Add( ctx.CurrentKeyboard.FindZone( "Zone" )[0], plugin, "Skipped", "SkippedValue" );
            string p1 = FilePath( "Skipped1" );
            string p2 = FilePath( "Skipped2" );
            ctx.ContextSave( p1 );

            PRIVOLIAContext ctx2 = new PRIVOLIAContext();
            ctx2.ContextLoad( p1 );
            VKey k2 = ctx2.CurrentKeyboard.FindZone( "Zone" )[0];
            // No plugin runs in ctx2, so nothing claims the data and its final dictionary for that
            // key is null.
            Assert.IsTrue( ctx2._pluginManager.ConfigManager.SharedDictionary.GetFinalDictionary( k2, plugin ) == null, "No plugin runs: its data is skipped." );
            ctx2.ContextSave( p2 );
            // The check reads the raw file text, so the value only has to be present in p2, not
            // placed at any given spot.
            Assert.IsTrue( File.ReadAllText( p2 ).Contains( "SkippedValue" ), "Skipped data is written back." );
        }

        [Test]
        public void RenamingAModeRenamesItInTheCurrentMode()
        {
            VKeyboard kb = new PRIVOLIAContext().Add( new VKeyboard( "kb" ) );
            kb.AddMode( "Shift" );
            kb.AddMode( "Alt" );
            kb.SetCurrentMode( "Shift+Alt" );
            kb.RenameMode( "Shift", "Caps" );
            // Equality holds even though the rename replaced just one part of the combined current
            // mode.
            Assert.IsTrue( kb.CurrentMode == new VKeyboardMode( "Caps+Alt" ) );
            // The text form is expected as "Alt+Caps", not "Caps+Alt", even though the two compare
            // equal.
            Assert.IsTrue( kb.CurrentMode.ToString() == "Alt+Caps" );
        }

        [Test]
        public void PressingAKeyRaisesDownUpThenPressed()
        {
            VKeyboard kb = new PRIVOLIAContext().Add( new VKeyboard( "kb" ) );
            kb.AddMode( "Shift" );
            VKey k = new VKey();
            kb.DefaultZone.Add( k );
            // The default actual key sends "a", but in Shift mode the shifted actual key must be
            // used, so "a" must not show up in sent.
            k.Default.OnKeyDownCommands.Add( "a" );
            VActualKey shifted = k.FindOrCreate( new VKeyboardMode( "Shift" ) );
            shifted.OnKeyDownCommands.Add( "A-down" );
            shifted.OnKeyUpCommands.Add( "A-up" );
            kb.SetCurrentMode( "Shift" );

            List<string> sent = new List<string>();
            kb.KeyDown += delegate( object s, VKeyInteractionEventArgs e ) { Assert.IsTrue( e.Key == k ); sent.AddRange( e.ActualKey.OnKeyDownCommands ); };
            kb.KeyUp += delegate( object s, VKeyInteractionEventArgs e ) { sent.AddRange( e.ActualKey.OnKeyUpCommands ); };
            // "?" would mark an event that carried an actual key other than the shifted one.
            kb.KeyPressed += delegate( object s, VKeyInteractionEventArgs e ) { sent.Add( e.ActualKey == shifted ? "pressed" : "?" ); };
            k.Press();
            // The joined text pins both which commands are sent and their order: down commands,
            // then up commands, then the pressed event.
            Assert.IsTrue( String.Join( ",", sent.ToArray() ) == "A-down,A-up,pressed" );
        }

        [Test]
        public void FindOrCreateZoneFindsAZoneByAnUntrimmedName()
        {
            VKeyboard kb = new PRIVOLIAContext().Add( new VKeyboard( "kb" ) );
            // The second call must find the zone the first one created, not add another zone for
            // the same untrimmed name.
            Assert.IsTrue( kb.FindOrCreateZone( " Z " ) == kb.FindOrCreateZone( " Z " ) );
        }

        /// <summary>
        /// If reading on from the last element loops instead of ending, the test fails after 10000
        /// ms instead of hanging.
        /// </summary>
        [Test, Timeout( 10000 )]
        public void ReadingOnFromTheLastElementEnds()
        {
            // The input holds one element, A, so a single ReadToNextElement must reach the end,
            // and using disposes the reader.
            using( ContextElementReader r = ContextElementReader.Create( TestBase.GetBasicContext(), "<PRIVOLIAElements><A/></PRIVOLIAElements>" ) )
            {
                r.ReadToNextElement();
                Assert.IsTrue( r.End );
            }
        }
    }
}
