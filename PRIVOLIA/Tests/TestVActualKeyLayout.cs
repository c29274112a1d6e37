/*
 * Checks actual key layouts. setUp makes a context with keyboard "VKeyboard1" and zone
 * "VKeyboardZone1". The tests add one key and check three things: its key layout starts with a
 * Default, FindOrCreate for a mode adds exactly one actual key layout, and a keyboard layout added
 * later gets its own key layouts with defaults. Event handlers only set bool flags, which the
 * tests assert afterwards.
 */
using NUnit.Framework;
using PRIVOLIA.Kernel;

namespace PRIVOLIA.Tests
{
	/// <summary>
	/// Test the function of <see cref="VActualKeyLayout"/>.
	/// </summary>
    [TestFixture]
    public class TestVActualKeyLayout
    {
        PRIVOLIAContext _ctx;

        /// <summary>
        /// Set only by the ActualKeyLayoutAdded handler. The test clears it before subscribing.
        /// </summary>
        bool _eventActualKeyLayoutAdded;
        /// <summary>
        /// Set only by the LayoutAdded handler. The test clears it just before the Add that should
        /// raise the event.
        /// </summary>
        bool _eventLayoutAdded;
        #region setUp
        [SetUp]
        public void setUp()
        {
            _ctx = new PRIVOLIAContext();
            _ctx.Add(new VKeyboard("VKeyboard1"));
            _ctx["VKeyboard1"].FindOrCreateZone("VKeyboardZone1");
        }
        #endregion
		#region DefaultVActualKeyLayout
		/// <summary>
		/// Test whether the default <see cref="VActualKeyLayout"/> exists.
		/// </summary>
        [Test]
        public void DefaultVActualKeyLayout()
        {
            // The key is the first and only one in the zone, so index 0 below refers to it.
            _ctx["VKeyboard1"].FindZone("VKeyboardZone1").Add(new VKey());
            Assert.IsNotNull(_ctx["VKeyboard1"].FindZone("VKeyboardZone1")[0].CurrentLayout.Default, "There are not the default actualkeylayout");
        }
        #endregion
        #region
        /// <summary>
        /// Creation of <see cref="VActualKeyLayout"/>.
        /// </summary>
        [Test]
        public void CreateVActualKeyLayout()
        {
            _ctx["VKeyboard1"].FindZone("VKeyboardZone1").Add(new VKey());
            // Counted before the mode is added, so the later difference measures only the actual
            // key layout created for "Alt".
            int beforeCount = _ctx["VKeyboard1"].FindZone("VKeyboardZone1")[0].CurrentLayout.ActualKeyLayouts.Count;
            Assert.IsNotNull(_ctx["VKeyboard1"].FindZone("VKeyboardZone1")[0].CurrentLayout.Default, "There are not the default actualkeylayout");
            _eventActualKeyLayoutAdded = false;
            _ctx["VKeyboard1"].ActualKeyLayoutAdded += new VActualKeyLayoutEventHandler(TestVActualKeyLayout_ActualKeyLayoutAdded);
            // Registers "Alt" on the keyboard before the key layout is asked for an actual key
            // layout in that mode.
            _ctx["VKeyboard1"].AddMode("Alt");
            _ctx["VKeyboard1"].FindZone("VKeyboardZone1")[0].CurrentLayout.FindOrCreate(new VKeyboardMode("Alt"));
            // Example: with 1 actual key layout (the default) before, there must be 2 after, a
            // difference of exactly 1.
            Assert.IsTrue(_ctx["VKeyboard1"].FindZone("VKeyboardZone1")[0].CurrentLayout.ActualKeyLayouts.Count - beforeCount == 1, "There is an abnormal number of KeyLayouts");
            Assert.IsTrue(_eventActualKeyLayoutAdded,"ActualKeyLayoutAdded event has not fired");
        }

        void TestVActualKeyLayout_ActualKeyLayoutAdded(object sender, VActualKeyLayoutEventArgs e)
        {
            _eventActualKeyLayoutAdded = true;
        }
        #endregion
        [Test]
        public void CreateLayout()
        {
            _ctx["VKeyboard1"].FindZone("VKeyboardZone1").Add(new VKey());
            _ctx["VKeyboard1"].AddMode("alt");
            // An "alt" actual key layout is created on the current layout before "OtherLayout1"
            // exists.
            _ctx["VKeyboard1"].FindZone("VKeyboardZone1")[0].FindOrCreate(new VKeyboardMode("alt"));
            _ctx["VKeyboard1"].LayoutAdded+=new VKeyboardLayoutEventHandler(TestVActualKeyLayout_LayoutAdded);
            _eventLayoutAdded = false;
            // Adding to the keyboard's layout collection must raise LayoutAdded on the keyboard
            // itself.
            _ctx["VKeyboard1"].Layouts.Add(new VKeyboardLayout("OtherLayout1"));
            Assert.IsTrue(_eventLayoutAdded,"LayoutAdded event has not fired");
            Assert.IsNotNull(_ctx["VKeyboard1"].FindZone("VKeyboardZone1")[0].CurrentLayout.Default,"There are not the default actualkeylayout for default layout");
            // The new layout already carries the zone and a key layout with its own Default,
            // without any call on it.
            Assert.IsNotNull(_ctx["VKeyboard1"].Layouts["OtherLayout1"].FindZone("VKeyboardZone1")[0].Default, "There are not the default actualkeylayout for new layout (OtherLayout1)");
            _ctx["VKeyboard1"].Layouts["OtherLayout1"].FindZone("VKeyboardZone1")[0].FindOrCreate(new VKeyboardMode("alt"));
            // After FindOrCreate for "alt", Find for that mode must return an object other than
            // Default.
            Assert.IsTrue(_ctx["VKeyboard1"].Layouts["OtherLayout1"].FindZone("VKeyboardZone1")[0].Find(new VKeyboardMode("alt")) != _ctx["VKeyboard1"].Layouts["OtherLayout1"].FindZone("VKeyboardZone1")[0].Default, "There are not the actualkeylayout for alt mode of new layout (OtherLayout1)");
        }

        void TestVActualKeyLayout_LayoutAdded(object sender, VKeyboardLayoutEventArgs e)
        {
            _eventLayoutAdded = true;
        }
    }
}
