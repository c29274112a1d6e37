/*
 * Tests keyboard-level operations: renaming a keyboard, adding and removing zones, and adding,
 * removing, renaming and switching modes. Each test works on the context's current keyboard or on
 * one it adds, after Init reloads the context from the default XML. Several tests hook a handler
 * that writes a distinct value into the shared _eventCode field (0 rename, 1 zone added, 2 and 3
 * zone removed) so the test can assert whether the event fired; handlers also check their event
 * arguments. DEBUG is defined so the Debug.Print calls in handlers are compiled in.
 */
#define DEBUG
#region using directives

using System;

using NUnit.Framework;

#endregion

using System.Diagnostics;
using PRIVOLIA.Kernel;


namespace PRIVOLIA.Tests
{
    [TestFixture]
    public class TestVKeyboard
    {
        /// <summary>
        /// Replaced by Init before every test, so each test starts from the default XML content.
        /// </summary>
        private PRIVOLIAContext _ctx;
        /// <summary>
        /// Shared with the handlers so they can compare the keyboard or zone in the event against
        /// the one under test.
        /// </summary>
        private VKeyboard _tmpKeyboard;
        /// <summary>
        /// Minus one means no handler has written a code yet; each handler writes its own value so
        /// assertions can tell which event ran.
        /// </summary>
        private int _eventCode = -1;

        [SetUp]
        public void Init()
        {
            _ctx = new PRIVOLIAContext();

            _ctx.LoadDefaultXml();
        }

        [Test]
        public void renameKeyboard()
        {
            _ctx.KeyboardRenamed += _ctx_KeyboardRenamed;
            // The rename is applied to whichever keyboard the default XML makes current.
            _tmpKeyboard = _ctx.CurrentKeyboard;
            var oldName = _tmpKeyboard.Name;
            _tmpKeyboard.Rename("renamedKB");
            Assert.IsTrue(_tmpKeyboard.Name == "renamedKB", "the current name is not the new name");
            // After renaming, the context indexer must resolve the new name to the same object,
            // not a copy.
            Assert.IsTrue(_ctx["renamedKB"] == _tmpKeyboard, "the keybord returned by name is the correct keboard");
            Assert.IsTrue(_eventCode == 0, "the event was not fired");

        }

        /// <summary>
        /// Sets code 0 and checks that the event carries the renamed keyboard itself.
        /// </summary>
        private void _ctx_KeyboardRenamed(object sender, VKeyboardEventArgs e)
        {
            _eventCode = 0;
            Debug.Print("_ctx_KeyboardRenamed tested");
            Assert.IsTrue(_tmpKeyboard == e.Keyboard, "The keybaord received form event is not the keyboard expected");
        }

        [Test]
        public void findOrCreateZone()
        {
            _tmpKeyboard = _ctx.CurrentKeyboard;

            _tmpKeyboard.ZoneAdded += _ctx_ZoneAdded;

            int zoneCount_before = _tmpKeyboard.Zones.Count;
            VKeyboardZone theDefaultZone = _tmpKeyboard.DefaultZone;
            // Asking for an existing zone name must return that zone and add nothing, so the count
            // check below expects exactly one more zone after the new name only.
            VKeyboardZone tempVKZ = _tmpKeyboard.FindOrCreateZone(theDefaultZone.Name);
            Assert.IsTrue(theDefaultZone == tempVKZ);
            // A new name creates the zone and raises ZoneAdded, whose handler checks the name is
            // newZone.
            VKeyboardZone findOrCreateZone = _tmpKeyboard.FindOrCreateZone("newZone");
            Assert.IsTrue(_tmpKeyboard.Zones.Count == zoneCount_before + 1);
            Assert.IsTrue(_eventCode == 1, "the event was not fired");
        }

        /// <summary>
        /// Sets code 1; the assertion on the name ties the event to the zone created by
        /// findOrCreateZone.
        /// </summary>
        private void _ctx_ZoneAdded(object sender, VKeyboardZoneEventArgs e)
        {
            _eventCode = 1;
            Debug.Print("_ctx_ZoneAdded tested");
            Assert.IsTrue(e.Zone.Name == "newZone");
        }

        [Test]
        public void removeDefaultZone()
        {
            _tmpKeyboard = _ctx.CurrentKeyboard;
            _tmpKeyboard.ZoneRemoved += _ctx_ZoneRemoved;
            VKeyboardZone theDefaultZone = _tmpKeyboard.DefaultZone;

            int zoneCount_before = _tmpKeyboard.Zones.Count;

            // Removing the default zone is expected to throw an ApplicationException with this
            // exact message; if nothing is thrown, the checks below still confirm the zone count
            // is unchanged and no removal event fired.
            try
            {
                _tmpKeyboard.RemoveZone(theDefaultZone.Name);
            }
            catch (System.ApplicationException caughtEx)
            {
                Debug.Print("removeDefaultZone exeption catched");
                Assert.IsTrue(caughtEx.Message == "The Default Zone can not be removed."); 
            }
                
            Assert.IsTrue(_tmpKeyboard.Zones.Count == zoneCount_before, "the nuber of zone are decrease");
            Assert.IsFalse(_eventCode == 2, "the event was fired");
        }

        /// <summary>
        /// Sets code 2, which removeDefaultZone expects never to see.
        /// </summary>
        private void _ctx_ZoneRemoved(object sender, VKeyboardZoneEventArgs e)
        {
            _eventCode = 2;
        }

        [Test]
        public void removeNotDefaultZone()
        {
            _tmpKeyboard = _ctx.CurrentKeyboard;
            _tmpKeyboard.ZoneRemoved += _ctx_ZoneRemoved2;

            int zoneCount_before = _tmpKeyboard.Zones.Count;

            VKeyboardZone newZone = _tmpKeyboard.FindOrCreateZone("newZone");
            Assert.IsTrue(_tmpKeyboard.Zones.Count == zoneCount_before + 1, "number of zone is not increase");

            // RemoveZone is expected to return the zone it removed, so it can be compared by
            // reference with the one just created.
            VKeyboardZone removedZone = _tmpKeyboard.RemoveZone("newZone");
            Assert.IsTrue(removedZone == newZone, "removed zone is not the zone created");


            Assert.IsTrue(_tmpKeyboard.Zones.Count == zoneCount_before, "number of zone is not decrease");
            Assert.IsTrue(_eventCode == 3, "the event was not fired");
            
        }

        /// <summary>
        /// Uses code 3 instead of 2 so this test's assertion is not satisfied by the handler from
        /// removeDefaultZone.
        /// </summary>
        private void _ctx_ZoneRemoved2(object sender, VKeyboardZoneEventArgs e)
        {
            _eventCode = 3;
        }

        [Test]
        public void addMode()
        {

            var kb = _ctx.CurrentKeyboard;
            // The handler only asserts on the mode name and sets no event code, so this test does
            // not check that the event fired.
            kb.ModeAdded += new VKeyboardModeAddedEventHandler(kb_ModeAdded);
            var nbModes = kb.Modes.Count;

            kb.AddMode("testMode");

            Assert.IsTrue(kb.Modes.Count == nbModes + 1, "Mode was not added");
        }

        private void kb_ModeAdded(object sender, VKeyboardModeAddedEventArgs e)
        {

            Assert.IsTrue(e.Mode.ToString() == "testMode", "Mode in VKeyboardEventArgs is not testMode");
        }

        [Test]
        public void removeMode()
        {

            var kb = _ctx.CurrentKeyboard;
            kb.ModeRemoved += new VKeyboardModeRemovedEventHandler(kb_ModeRemoved);
            var nbModes = kb.Modes.Count;

            // The mode is added first so that removing it brings the count back to the starting
            // value.
            kb.AddMode("testMode");
            Assert.IsTrue(kb.Modes.Count == nbModes + 1, "Mode was not added");
            kb.RemoveMode("testMode");
            Assert.IsTrue(kb.Modes.Count == nbModes, "Mode was not removed");
        }
        private void kb_ModeRemoved(object sender, VKeyboardModeRemovedEventArgs e)
        {
            Assert.IsTrue(e.Mode.ToString() == "testMode", "Mode in VKeyboardEventArgs is not testMode");
        }

        [Test]
        public void renameMode()
        {
            // Builds a keyboard with one key whose testMode1 entry exists on the key and in both
            // the unnamed layout and testLayout1, so a rename must reach all three.
            _ctx.Add(new VKeyboard("testKeyboard1"));
            _ctx["testKeyboard1"].FindOrCreateZone("testZone1");
            _ctx["testKeyboard1"].AddMode("testMode1");
            _ctx["testKeyboard1"].FindZone("testZone1").Add(new VKey());
            _ctx["testKeyboard1"].FindZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1"));
            _ctx["testKeyboard1"].Layouts[""].FindOrCreateZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1"));
            _ctx["testKeyboard1"].Layouts.Add(new VKeyboardLayout("testLayout1"));
            _ctx["testKeyboard1"].Layouts["testLayout1"].FindOrCreateZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1"));

            Assert.IsTrue(_ctx["testKeyboard1"].FindZone("testZone1")[0].Find(new VKeyboardMode("testMode1")) != null);
            //RenameMode
            _ctx["testKeyboard1"].RenameMode("testMode1", "testMode1a");
            Assert.IsTrue(_ctx["testKeyboard1"].FindZone("testZone1")[0].Find(new VKeyboardMode("testMode1a")) != null);
            Assert.IsTrue(_ctx["testKeyboard1"].Layouts[""].FindOrCreateZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1a")) != _ctx["testKeyboard1"].Layouts[""].FindOrCreateZone("testZone1")[0].Default);
            Assert.IsTrue(_ctx["testKeyboard1"].Layouts["testLayout1"].FindOrCreateZone("testZone1")[0].Find(new VKeyboardMode("testMode1a")) != _ctx["testKeyboard1"].Layouts["testLayout1"].FindOrCreateZone("testZone1")[0].Default);
            // Restores the original name so the combined mode names below use testMode1.
            _ctx["testKeyboard1"].RenameMode("testMode1a", "testMode1");//back
            //Multimode
            _ctx["testKeyboard1"].AddMode("testMode2");            
            _ctx["testKeyboard1"].AddMode("testMode3");

            // Entries for combined modes are created on the key and in testLayout1 before one of
            // their parts is renamed.
            _ctx["testKeyboard1"].FindZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1+testMode2"));            
            _ctx["testKeyboard1"].FindZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1+testMode2+testMode3"));

            _ctx["testKeyboard1"].Layouts["testLayout1"].FindOrCreateZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1+testMode2"));
            _ctx["testKeyboard1"].Layouts["testLayout1"].FindOrCreateZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1+testMode2+testMode3"));

            // Renaming testMode2 is expected to rewrite it inside every combined name, so
            // testMode1+testMode2 is then found as testMode1+testMode2a.
            _ctx["testKeyboard1"].RenameMode("testMode2", "testMode2a");
            Assert.IsTrue(_ctx["testKeyboard1"].FindZone("testZone1")[0].Find(new VKeyboardMode("testMode1+testMode2a")) != null);
            Assert.IsTrue(_ctx["testKeyboard1"].FindZone("testZone1")[0].Find(new VKeyboardMode("testMode1+testMode2a+testMode3"))!=null);

            Assert.IsTrue(_ctx["testKeyboard1"].Layouts[""].FindOrCreateZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1+testMode2a")) != _ctx["testKeyboard1"].Layouts[""].FindOrCreateZone("testZone1")[0].Default);
            Assert.IsTrue(_ctx["testKeyboard1"].Layouts[""].FindOrCreateZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1+testMode2a+testMode3")) != _ctx["testKeyboard1"].Layouts[""].FindOrCreateZone("testZone1")[0].Default);

            Assert.IsTrue(_ctx["testKeyboard1"].Layouts["testLayout1"].FindOrCreateZone("testZone1")[0].Find(new VKeyboardMode("testMode1+testMode2a")) != _ctx["testKeyboard1"].Layouts["testLayout1"].FindOrCreateZone("testZone1")[0].Default);
            Assert.IsTrue(_ctx["testKeyboard1"].Layouts["testLayout1"].FindOrCreateZone("testZone1")[0].Find(new VKeyboardMode("testMode1+testMode2a+testMode3")) != _ctx["testKeyboard1"].Layouts["testLayout1"].FindOrCreateZone("testZone1")[0].Default);


        }

        [Test]
        public void setCurrentMode()
        {

            var kb = _ctx.CurrentKeyboard;
            // The handler checks that the previous mode differs from testMode and the new one
            // equals it.
            kb.CurrentModeChanged += new VKeyboardModeEventHandler(kb_CurrentModeChanged);
            var nbModes = kb.Modes.Count;

            kb.AddMode("testMode");
            Assert.IsTrue(kb.Modes.Count == nbModes + 1, "Mode was not added");
            // The mode must be added before it can be made current.
            kb.SetCurrentMode("testMode");
            Assert.IsTrue(kb.CurrentMode.ToString() == "testMode", "currentMode was not set");

           
        }
        private void kb_CurrentModeChanged(object sender, VKeyboardModeEventArgs e)
        {
            Assert.IsTrue(e.PreviousMode.ToString() != "testMode", "Mode in VKeyboardEventArgs is not testMode");
            Assert.IsTrue(e.NewMode.ToString() == "testMode", "Mode in VKeyboardEventArgs is not testMode");
        }
    }
}
