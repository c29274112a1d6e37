/*
 * Checks that zone operations made through a keyboard are mirrored in the zones of one of its
 * layouts, looked up by name in the Layouts collection. setUp adds a fresh keyboard "VKeyboard1".
 * Each test creates, removes or renames a zone on that keyboard, then searches for it through the
 * layout.
 */
using NUnit.Framework;
using PRIVOLIA.Kernel;

namespace PRIVOLIA.Tests
{
	/// <summary>
	/// Test the <see cref="VKeyboardLayoutZone"/> functions.
	/// </summary>
    [TestFixture]
    public class TestVKeyboardLayoutZone
    {
        PRIVOLIAContext _ctx;
        #region setUp
        [SetUp]
        public void setUp()
        {
            _ctx = new PRIVOLIAContext();
            _ctx.Add(new VKeyboard("VKeyboard1"));
        }
        #endregion
        #region DefaultLayoutZone
        /// <summary>
        /// Test whether the default <see cref="VKeyboardLayoutZone"/> exists.
        /// </summary>
        [Test]
        public void DefaultLayoutZone()
        {
            // Only a keyboard has been added, so this layout zone must exist without any zone
            // being created explicitly.
            Assert.IsNotNull(_ctx["VKeyboard1"].Layouts[""].FindZone(""), "There is not the default LayoutZone for default Keyboard");
        }
        #endregion
        #region CreateVKeyboardLayoutZone
        /// <summary>
        /// Creation of the <see cref="VKeyboardLayoutZone"/>.
        /// </summary>
        [Test]
        public void CreateVKeyboardLayoutZone()
        {
            // The zone is created on the keyboard, and the test expects a layout zone of the same
            // name to appear in the layout.
            _ctx["VKeyboard1"].FindOrCreateZone("MyTestZone");
            Assert.IsNotNull(_ctx["VKeyboard1"].Layouts[""].FindZone("MyTestZone"), "MyTestZone doesn't exist");
        }
        #endregion
        #region RemoveVKeyboardLayoutZone
        /// <summary>
        /// Removal of the <see cref="VKeyboardLayoutZone"/>.
        /// </summary>
        [Test]
        public void RemoveVKeyboardLayoutZone()
        {
            _ctx["VKeyboard1"].FindOrCreateZone("MyTestZone");
            // Removal by name on the keyboard must also remove the matching layout zone.
            _ctx["VKeyboard1"].RemoveZone("MyTestZone");
            Assert.IsNull(_ctx["VKeyboard1"].Layouts[""].FindZone("MyTestZone"), "MyTestZone exist");
        }
        #endregion
        #region RenameVKeyboardLayoutZone
        /// <summary>
        /// RenameZone the <see cref="VKeyboardLayoutZone"/>.
        /// </summary>
        [Test]
        public void RenameVKeyboardLayoutZone()
        {
            VKeyboardZone vkbzone = _ctx["VKeyboard1"].FindOrCreateZone("MyTestZone");
            // On a keyboard, RenameZone takes the zone object rather than its old name, unlike the
            // name-based RenameZone on a layout.
            _ctx["VKeyboard1"].RenameZone(vkbzone, "MyTestZoneRenamed");
            Assert.IsNull(_ctx["VKeyboard1"].Layouts[""].FindZone("MyTestZone"), "MyTestZone exist");
            Assert.IsNotNull(_ctx["VKeyboard1"].Layouts[""].FindZone("MyTestZoneRenamed"), "MyTestZoneRenamed doesn't exist");
        }
        #endregion
    }
}
