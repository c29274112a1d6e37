/*
 * Runs as an NUnit fixture that rebuilds a basic context before each test. The one test marked
 * [Test] clones every keyboard in the context and checks that no clone's name is already taken
 * there.
 */
using PRIVOLIA.Kernel;
using NUnit.Framework;

namespace PRIVOLIA.Tests.Kernel
{
    [TestFixture]
    public class TestClone
    {
        /// <summary>
        /// Replaced by Init before every test, so a clone made in one test never reaches the
        /// context seen by another.
        /// </summary>
        PRIVOLIAContext _ctx;
        #region setUp
        [SetUp]
        public void Init()
        {
            _ctx = TestBase.GetBasicContext();
        }
        #endregion
        #region clone
        [Test]
        public void TestCloneKeyboard()
        {
            // Each clone has a name that no keyboard of the context has.
            foreach (VKeyboard vkb in _ctx)
            {
                VKeyboard clone = vkb.Clone();
                // The context indexer gives null for a name it does not hold, so a null result
                // here means the clone's name is unused.
                Assert.IsTrue(_ctx[clone.Name] == null);
            }
        }
        public void TestVActualKeyClone()
        {
            VActualKey vak = _ctx.CurrentKeyboard.FindZone("Zone")[0].Current;

        }
        #endregion
        public void TestVKeyboardLayoutClone()
        {
            VKeyboardLayout tmp = _ctx.CurrentKeyboard.Layouts.CurrentLayout;
            
        }
        public void TestVKeyboardLayoutZoneClone()
        {
            VKeyboardLayoutZone tmp = _ctx.CurrentKeyboard.Layouts.CurrentLayout.FindZone("Zone");
        }
        public void TestVKeyLayoutClone()
        {
            VKeyLayout tmp = _ctx.CurrentKeyboard.FindZone("Zone")[0].CurrentLayout;
        
        }
    }
    
}
