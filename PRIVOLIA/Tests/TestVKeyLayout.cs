/*
 * Checks that each VKey added to or removed from a keyboard zone adds or removes exactly one key
 * layout in the zone of the same name under the layout looked up with the empty name. Each test
 * first measures a baseline count, so layouts that already exist do not affect the result.
 */
using System.Collections.Generic;
using NUnit.Framework;
using PRIVOLIA.Kernel;

namespace PRIVOLIA.Tests
{
    [TestFixture]
    public class TestVKeyLayout
    {
        PRIVOLIAContext _ctx;

        [SetUp]
        public void setUp()
        {
            _ctx = new PRIVOLIAContext();
            _ctx.Add(new VKeyboard("VKeyboard1"));
            // Both tests call FindZone on this zone, so it must exist before they run.
            _ctx["VKeyboard1"].FindOrCreateZone("VKeyboardZone1");
        }

        [Test]
        public void CreateVKeyLayout()
        {
            int count = _ctx["VKeyboard1"].Layouts[""].FindOrCreateZone("VKeyboardZone1").
                             KeyLayouts.Count;

            _ctx["VKeyboard1"].FindZone("VKeyboardZone1").Add(new VKey());

            Assert.IsTrue(_ctx["VKeyboard1"].Layouts[""].FindOrCreateZone("VKeyboardZone1").
                           KeyLayouts.Count - count == 1, 
                           "There is an abnormal number of KeyLayouts");
        }

        [Test]
        public void RemoveVKeyLayout()
        {
            int count = _ctx["VKeyboard1"].Layouts[""].FindOrCreateZone("VKeyboardZone1").
                             KeyLayouts.Count;

            VKey key = new VKey();
            _ctx["VKeyboard1"].FindZone("VKeyboardZone1").Add(key);

            Assert.IsTrue(_ctx["VKeyboard1"].Layouts[""].FindOrCreateZone("VKeyboardZone1").
                          KeyLayouts.Count - count == 1,
                           "There is an abnormal number of KeyLayouts");

            // Removing the same key must bring the count back to the baseline, a difference of
            // zero.
            _ctx["VKeyboard1"].FindZone("VKeyboardZone1").Remove(key);

            Assert.IsTrue(_ctx["VKeyboard1"].Layouts[""].FindOrCreateZone("VKeyboardZone1").
                          KeyLayouts.Count - count == 0,
                           "There is an abnormal number of KeyLayouts");
        }
    }
}
