/*
 * Checks the layout collection of the current keyboard, using a context reloaded from the default
 * XML before each test. The tests cover adding and renaming layouts, creating, renaming and
 * removing layout zones, and switching the current layout. Event handlers set or assert through
 * the shared _eventCode flag, which setUp clears.
 */
using System;
using PRIVOLIA.Kernel;
using NUnit.Framework;

namespace PRIVOLIA.Tests
{
	#region TestVKeyboardLayout
	/// <summary>
	/// Test the <see cref="VKeyboardLayout"/> functionalities.
	/// </summary>
    [TestFixture]
    public class TestVKeyboardLayout
    {
        PRIVOLIAContext _ctx;
        /// <summary>
        /// Shared by all tests, because NUnit by default reuses one fixture instance. Without the
        /// reset in setUp, a flag set in one test could make a later test's event assertion pass.
        /// </summary>
        bool _eventCode;
        /// <summary>
        /// Initialization
        /// </summary>
        #region setUp
        [SetUp]
        public void setUp()
        {
            _ctx = new PRIVOLIAContext();
            _ctx.LoadDefaultXml();
            _eventCode = false;
        }

        /// <summary>
        /// Runs once before any test, ahead of the per-test setUp, which clears the flag again
        /// anyway.
        /// </summary>
        [OneTimeSetUp]
        public void Init()
        {
            _eventCode = false;
        }

        #endregion

        #region CreateVKeyboardLayout
        /// <summary>
        /// Create a <see cref="VKeyboardLayout"/>.
        /// </summary>
        [Test]
        public void CreateVKeyboardLayout()
        {
            VKeyboard tmpkb = _ctx.CurrentKeyboard;
            // The handler is attached to the Layouts collection, not to the keyboard.
            tmpkb.Layouts.LayoutAdded+=new VKeyboardLayoutEventHandler(Layouts_LayoutAdded);
            int beforeCount = tmpkb.Layouts.Count;
            // Adds an unnamed layout, and the count must rise by exactly one.
            tmpkb.Layouts.Add(new VKeyboardLayout());
            Assert.IsTrue(beforeCount+1 == tmpkb.Layouts.Count,"layout not added");
            Assert.IsTrue(_eventCode,"event LayoutAdded not fired");
        }

        void Layouts_LayoutAdded(object sender, VKeyboardLayoutEventArgs e)
        {
            _eventCode = true;
        }
        #endregion

        #region RenameVKeyboardLayout
        /// <summary>
        /// Renames a <see cref="VKeyboardLayout"/>.
        /// </summary>
        [Test]
        public void RenameVKeyboardLayout()
        {
            VKeyboard tmpkb = _ctx.CurrentKeyboard;
            tmpkb.Layouts.LayoutRenamed +=new VKeyboardLayoutEventHandler(Layouts_LayoutRenamed);
            int beforeCount = tmpkb.Layouts.Count;
            VKeyboardLayout testLayout = new VKeyboardLayout("testLayout");
            tmpkb.Layouts.Add(testLayout);
            Assert.IsTrue(beforeCount+1 == tmpkb.Layouts.Count,"layout not added");
            // RenameLayout takes the old name by reference, so it is copied into a local variable
            // first.
            string oldName = testLayout.Name;
            tmpkb.Layouts.RenameLayout(testLayout, ref oldName, "newName");
            // After the rename, the layout must no longer be found under its old name and must be
            // found under the new one.
            Assert.IsTrue(tmpkb.Layouts["testLayout"] == null,"testLayout was not removed");
            Assert.IsTrue(tmpkb.Layouts["newName"] != null,"newName was not create");
            Assert.IsTrue(_eventCode,"event LayoutRenamed not fired");
        }

        void Layouts_LayoutRenamed(object sender, VKeyboardLayoutEventArgs e)
        {
            // Requires the layout to still carry its old name while LayoutRenamed is raised;
            // otherwise this assertion fails inside the rename.
            Assert.IsTrue(e.Layout.Name =="testLayout","bad layout is renamed");
            _eventCode = true;
        }

        #endregion
        #region FindOrCreateZone
        /// <summary>
        /// Creates a Zone on a <see cref="VKeyboardLayout"/>.
        /// </summary>
        [Test]
        public void FindOrCreateZone()
        {
            VKeyboardLayout currentLayout = _ctx.CurrentKeyboard.Layouts.CurrentLayout;
            int countBefore = currentLayout.Zones.Count;
            // Two calls with the same name must add one zone only. Example: with 1 zone before,
            // the count goes to 2 on the first call and stays 2 on the second.
            currentLayout.FindOrCreateZone("testCreateZone");
            Assert.IsTrue(countBefore+1 == currentLayout.Zones.Count,"Zone was not added");
            currentLayout.FindOrCreateZone("testCreateZone");
            Assert.IsTrue(countBefore+1 == currentLayout.Zones.Count,"Zone was not find");
            Assert.IsTrue(currentLayout.FindZone("testCreateZone") != null,"zone was not find");
        }

        /// <summary>
        /// Renames a Zone
        /// </summary>
        [Test]
        public void RenameZone()
        {
            VKeyboardLayout currentLayout = _ctx.CurrentKeyboard.Layouts.CurrentLayout;
            int countBefore = currentLayout.Zones.Count;
            currentLayout.FindOrCreateZone("testCreateZone");
            Assert.IsTrue(countBefore+1 == currentLayout.Zones.Count,"Zone was not added");
            // On a layout, RenameZone takes the old and new names as strings.
            currentLayout.RenameZone("testCreateZone","testRenameZone");
            Assert.IsTrue(currentLayout.FindZone("testCreateZone") == null,"Zone was not rename");
            Assert.IsTrue(currentLayout.FindZone("testRenameZone") != null,"Zone was not rename");
        }

        /// <summary>
        /// Remove a <see cref="VKeyboardLayoutZone"/>.
        /// </summary>
        [Test]
        public void RemoveZone()
        {
            VKeyboardLayout currentLayout = _ctx.CurrentKeyboard.Layouts.CurrentLayout;
            int countBefore = currentLayout.Zones.Count;
            currentLayout.FindOrCreateZone("testRemoveZone");
            Assert.IsTrue(countBefore+1 == currentLayout.Zones.Count,"Zone was not added");
            // Removal by name must bring the count back to its value before the zone was created.
            currentLayout.RemoveZone("testRemoveZone");
            Assert.IsTrue(countBefore == currentLayout.Zones.Count,"Zone was not removed");
            Assert.IsTrue(currentLayout.FindZone("testRemoveZone") == null,"Zone was not removed");
        }
        #endregion
        #region ChangementDeLayout
        /// <summary>
        /// Tests the changment of <see cref="VKeyboardLayout"/>.
        /// </summary>
        [Test]
        public void CurrentLayoutChanged()
        {
            // Subscribed before the new layout is made current, so that the assignment raises the
            // event seen here.
            _ctx.CurrentKeyboard.Layouts.CurrentLayoutChanged+=new EventHandler(Layouts_CurrentLayoutChanged);
            _ctx.CurrentKeyboard.Layouts.Add(new VKeyboardLayout("testLayout"));
            // The layout is fetched back through the name indexer, then assigned to CurrentLayout,
            // which must raise CurrentLayoutChanged.
            _ctx.CurrentKeyboard.Layouts.CurrentLayout = _ctx.CurrentKeyboard.Layouts["testLayout"];
            Assert.IsTrue(_eventCode,"CurrentLayoutChanged was not fired");
        }

        void Layouts_CurrentLayoutChanged(object sender, EventArgs e)
        {
            _eventCode = true;
        }
        #endregion
    }
    #endregion
}
