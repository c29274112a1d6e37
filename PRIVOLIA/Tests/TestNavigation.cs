/*
 * Builds a basic context, walks down from a keyboard to one of its actual keys, and follows the
 * parallel chain of layout objects at each level, keeping each in a field. TestNav then reads
 * every back-reference property along both chains. No value is compared, so the test fails only if
 * a getter throws.
 */
using PRIVOLIA.Kernel;
using NUnit.Framework;

namespace PRIVOLIA.Tests
{
	#region TestNavigation
	/// <summary>
	/// Tests the navigation property of the layers.
	/// </summary>
    [TestFixture]
    public class TestNavigation
    {
        /// <summary>
        /// Init fills these fields top-down, each one taken from the one filled before it.
        /// </summary>
        PRIVOLIAContext _ctx;
        VKeyboard _vKeyboard;
        VKeyboardZone _vKeyboardZone;
        VKey _vKey;
        VActualKey _vActualKey;
        /// <summary>
        /// The layout-side fields mirror the object chain above them: collection, keyboard layout,
        /// layout zone, key layout, actual key layout.
        /// </summary>
        VKeyboardLayoutCollection _vKeyboardLayoutCollection;
        VKeyboardLayout _vKeyboardLayout;
        VKeyboardLayoutZone _vKeyboardLayoutZone;
        VKeyLayout _vKeyLayout;
        VActualKeyLayout _vActualKeyLayout;

        /// <summary>
        /// Initialisation
        /// </summary>
        [SetUp]
        public void Init()
        {
            _ctx = TestBase.GetBasicContext();
            // Relies on GetBasicContext holding a keyboard named "VKeyboard" with a zone "Zone"
            // that holds at least one key.
            _vKeyboard = _ctx["VKeyboard"];
            _vKeyboardZone = _vKeyboard.FindZone("Zone");
            _vKey = _vKeyboardZone[0];
            _vActualKey = _vKey.Current;
            _vKeyboardLayoutCollection = _vKeyboard.Layouts;
            // Each layout field below is taken from the CurrentLayout of the matching object, so
            // the whole layout chain belongs to the current layout.
            _vKeyboardLayout = _vKeyboard.CurrentLayout;
            _vKeyboardLayoutZone = _vKeyboardZone.CurrentLayout;
            _vKeyLayout = _vKey.CurrentLayout;
            _vActualKeyLayout = _vActualKey.CurrentLayout;
        }
        #region testNavigation
        /// <summary>
        /// Tests the navigation in the layers.
        /// </summary>
        [Test]
        public void TestNav()
        {
            // Each property is read into this throwaway variable so that its getter runs. The
            // values themselves are never checked.
            object o;
            // VKeyboard
            o = _vKeyboard.PRIVOLIAContext;
            // VKeyboardZone
            o = _vKeyboardZone.PRIVOLIAContext;
            o = _vKeyboardZone.VKeyboard;
            // VKey
            o = _vKey.PRIVOLIAContext;
            o = _vKey.VKeyboard;
            o = _vKey.VKeyboardZone;
            // VActualKey
            o = _vActualKey.PRIVOLIAContext;
            o = _vActualKey.VKeyboard;
            o = _vActualKey.VKeyboardZone;
            o = _vActualKey.VKey;

            // VKeyboardLayoutCollection
            o = _vKeyboardLayoutCollection.PRIVOLIAContext;
            o = _vKeyboardLayoutCollection.VKeyboard;

            // VKeyboardLayout
            o = _vKeyboardLayout.PRIVOLIAContext;
            o = _vKeyboardLayout.VKeyboard;

            // VKeyboardLayoutZone
            o = _vKeyboardLayoutZone.PRIVOLIAContext;
            o = _vKeyboardLayoutZone.VKeyboard;
            o = _vKeyboardLayoutZone.VKeyboardZone;
            o = _vKeyboardLayoutZone.VKeyboardLayout;

            // VKeyLayout
            o = _vKeyLayout.PRIVOLIAContext;
            o = _vKeyLayout.VKeyboard;
            o = _vKeyLayout.VKeyboardZone;
            o = _vKeyLayout.VKey;
            o = _vKeyLayout.VKeyboardLayout;
            o = _vKeyLayout.VKeyboardLayoutZone;

            // VActualKeyLayout
            o = _vActualKeyLayout.PRIVOLIAContext;
            o = _vActualKeyLayout.VKeyboard;
            o = _vActualKeyLayout.VKeyboardZone;
            o = _vActualKeyLayout.VKey;
            o = _vActualKeyLayout.VActualKey;
            o = _vActualKeyLayout.VKeyboardLayout;
            o = _vActualKeyLayout.VKeyboardLayoutZone;
            o = _vActualKeyLayout.VKeyLayout;
        }
        #endregion
    }
    #endregion
}
