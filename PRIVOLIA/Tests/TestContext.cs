/*
 * Checks add, rename and remove of keyboards on a PRIVOLIAContext. Each test subscribes a handler
 * to the matching context event, and that handler compares the event's keyboard with _tmpKeyboard.
 * The test sets _tmpKeyboard before the call that raises the event, so the comparison holds.
 */
using System;
using System.Collections.Generic;
using PRIVOLIA.Kernel;
using NUnit.Framework;

namespace PRIVOLIA.Tests
{
	/// <summary>
	/// Tests the <see cref="PRIVOLIAContext"/> object.
	/// </summary>
    [TestFixture]
    public class TestContext
    {
        /// <summary>
        /// Created fresh by Init for each test, so handlers subscribed in one test stay on a
        /// context that later tests never use.
        /// </summary>
        PRIVOLIAContext _ctx;
        /// <summary>
        /// Shared between a test and its event handler. It must be assigned before the context call
        /// whose event the handler checks.
        /// </summary>
        VKeyboard _tmpKeyboard;
        #region init
        [SetUp]
        public void Init()
        {
            _ctx = new PRIVOLIAContext();
        }
        #endregion

		/// <summary>
		/// Tests the method <see cref="PRIVOLIAContext.Add"/>.
		/// </summary>
        #region addKeyboard
        [Test]
        public void addKeyboard()
        {
            // Subscribed before Add so that the handler's assertion runs while Add raises
            // KeyboardAdded.
            _ctx.KeyboardAdded +=new VKeyboardEventHandler(_ctx_KeyboardAdded);
            _tmpKeyboard = new VKeyboard("kbAddTest");
            int nbKbBefore = _ctx.Keyboards.Count;
            VKeyboard retKb =_ctx.Add(_tmpKeyboard);
            Assert.IsTrue(retKb == _tmpKeyboard,"keyboard returned is not the keyboard crated");
            // If the context held 0 keyboards before the call, it must hold exactly 1 after it.
            Assert.IsTrue(_ctx.Keyboards.Count == nbKbBefore + 1,"keyboards count increase after adding");
            // Add must leave the keyboard with at least one zone, even though the test created
            // none.
            Assert.IsTrue(retKb.Zones.Count > 0,"no default zone created");
        }

        void _ctx_KeyboardAdded(object sender, VKeyboardEventArgs e)
        {
            Assert.IsTrue(e.Keyboard == _tmpKeyboard,"keyboard in VKeyboardEventArgs is _tmpKeyboard");
        }

        #endregion

		/// <summary>
		/// Tests the Rename methode of <see cref="PRIVOLIAContext"/>.
		/// </summary>
        #region renameKeyboard
        /// <summary>
        /// Tests the methode Rename.
        /// </summary>
        [Test]
        public void renameKeyboard()
        {
            _ctx.KeyboardRenamed += new VKeyboardEventHandler(_ctx_KeyboardRenamed);
            _tmpKeyboard = new VKeyboard("kbTest");
            // Rename is called on the keyboard itself, and the new name must be readable straight
            // away through Name.
            _tmpKeyboard.Rename("kbTestRenamed");
            Assert.IsTrue(_tmpKeyboard.Name.Equals("kbTestRenamed"),"the name is now 'kbTestRenamed'");
        }

        void _ctx_KeyboardRenamed(object sender, VKeyboardEventArgs e)
        {
            Assert.IsTrue(e.Keyboard.Name.Equals("kbTestRenamed"),"keybaord name in VKeyboardEventArgs is kbTestRenamed");
        }

        #endregion

		/// <summary>
		/// Tests the <see cref="PRIVOLIAContext.Remove(String)"/> method.
		/// </summary>
        #region removeKeyboard
        /// <summary>
        /// Tests the methode remove.
        /// </summary>
        [Test]
        public void removeKeyboard()
        {
            _ctx.KeyboardRemoved += new VKeyboardEventHandler(_ctx_KeyboardRemoved);
            // Loads keyboards first, so removal is checked in a context that holds other keyboards
            // as well as the test one.
            _ctx.LoadDefaultXml();
            int nbKb = _ctx.Keyboards.Count;
            _tmpKeyboard = new VKeyboard("kbTest");
            _ctx.Add(_tmpKeyboard);
            Assert.IsTrue(_ctx.Keyboards.Count == nbKb + 1,"nomber of keyboard was not increase");
            // Remove works by name and must return the same instance that was added, not a copy.
            VKeyboard retKb = _ctx.Remove("kbTest");
            Assert.IsTrue(retKb == _tmpKeyboard,"keyboard returned by remove methode is not the _tempkeyboard");
            Assert.IsTrue(_ctx.Keyboards.Count == nbKb,"nomber of keyboards was not decrease after removing");
            // After removal the indexer must give null for the removed name.
            Assert.IsTrue(_ctx["kbTest"] == null,"'kbTest' keyboard is not null");
        }

        void _ctx_KeyboardRemoved(object sender, VKeyboardEventArgs e)
        {
            Assert.IsTrue(e.Keyboard == _tmpKeyboard,"keyboard in VKeyboardEventArgs is not _tmpKeyboard");
        }
        #endregion
    }
}
