/*
 * Exercises copying a key out of a zone and pasting it into a zone of the same or another
 * keyboard, checking that labels, per-layout sizes and per-mode entries, including combined modes,
 * come along with it. Each test starts from a fresh context loaded from the default XML. Keys are
 * reached by index within a zone, and the assertions expect each paste to append one key, so a
 * pasted key is looked up one index past the last existing one.
 */
#region using directives


using NUnit.Framework;

#endregion

using PRIVOLIA.Kernel;


namespace PRIVOLIA.Tests
{
    [TestFixture]
    public class TestVKey
    {
        /// <summary>
        /// Rebuilt by Init before every test, so keyboards added by one test do not carry over into
        /// the next.
        /// </summary>
        private PRIVOLIAContext _ctx;

        [SetUp]
        public void Init()
        {
            _ctx = new PRIVOLIAContext();

            _ctx.LoadDefaultXml();
        }

        [Test]
        public void TestCloneVKey()
        {
            // Builds testKeyboard1 with one zone, one mode and one key; the zone and mode must
            // exist before the key's mode entry is created.
            _ctx.Add(new VKeyboard("testKeyboard1"));
            _ctx["testKeyboard1"].FindOrCreateZone("testZone1");
            _ctx["testKeyboard1"].AddMode("testMode1");
            _ctx["testKeyboard1"].FindZone("testZone1").Add(new VKey());
            _ctx["testKeyboard1"].FindZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1"));
            // The label is set on the key's default entry, not on the testMode1 entry.
            _ctx["testKeyboard1"].FindZone("testZone1")[0].Default.DownLabel = "DownLabel1";
            // The layout under the empty name is indexed without ever being added, while
            // testLayout1 is added explicitly below; the default size here differs from the
            // testMode1 size set next.
            _ctx["testKeyboard1"].Layouts[""].FindOrCreateZone("testZone1")[0].Default.SetProperties(109, 110, 111, 112);
            _ctx["testKeyboard1"].Layouts[""].FindOrCreateZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1")).SetProperties(31, 32, 33, 34);
            _ctx["testKeyboard1"].Layouts.Add(new VKeyboardLayout("testLayout1"));
            _ctx["testKeyboard1"].Layouts["testLayout1"].FindOrCreateZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1")).SetProperties(25, 26, 27, 28);

            // Copy yields a string that Paste reads back, so a key can be moved between zones
            // through plain text.
            var repString = _ctx["testKeyboard1"].FindZone("testZone1")[0].Copy();
            
            // Pasting into the source zone is expected to append the copy at index 1.
            VKey.Paste(repString, _ctx["testKeyboard1"].FindZone("testZone1"));

            Assert.IsTrue(_ctx["testKeyboard1"].FindZone("testZone1")[0].Default.DownLabel == _ctx["testKeyboard1"].FindZone("testZone1")[1].Default.DownLabel, "DownLabel doesn't equal");
            Assert.IsTrue(_ctx["testKeyboard1"].Layouts[""].FindZone("testZone1")[0].Default.H == _ctx["testKeyboard1"].Layouts[""].FindOrCreateZone("testZone1")[1].Default.H, "Height of default actualkeylayout doesn't equal");

            // Changes only the source key's default after the paste; its testMode1 entry keeps its
            // own values (31 to 34), so the testMode1 heights should still match.
            _ctx["testKeyboard1"].Layouts[""].FindZone("testZone1")[0].Default.SetProperties(70, 71, 72, 73);

            Assert.IsTrue(_ctx["testKeyboard1"].Layouts[""].FindZone("testZone1")[0].Find(new VKeyboardMode("testMode1")).H == _ctx["testKeyboard1"].Layouts[""].FindZone("testZone1")[1].Find(new VKeyboardMode("testMode1")).H, "Height of testMode1 actualkeylayout doesn't equal");

            //Second Test

            _ctx["testKeyboard1"].AddMode("testMode2");
            // testMode2 is added to keyboard1 and given a label and layout on key 0 only, so the
            // next paste carries a mode that keyboard2 lacks.
            _ctx["testKeyboard1"].FindZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode2"));
            _ctx["testKeyboard1"].FindZone("testZone1")[0].Find(new VKeyboardMode("testMode2")).DownLabel = "DownLabel2";
            _ctx["testKeyboard1"].Layouts[""].FindZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode2")).SetProperties(87, 88, 89, 90);

            //Second Test New Keyboard

            _ctx.Add(new VKeyboard("testKeyboard2"));
            // Mirrors keyboard1, but without testMode2 and with a different default size (330 to
            // 333) on its own key.
            _ctx["testKeyboard2"].FindOrCreateZone("testZone1");
            _ctx["testKeyboard2"].AddMode("testMode1");
            _ctx["testKeyboard2"].FindZone("testZone1").Add(new VKey());
            _ctx["testKeyboard2"].FindZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1"));
            _ctx["testKeyboard2"].Layouts[""].FindOrCreateZone("testZone1")[0].Default.SetProperties(330, 331, 332, 333);
            _ctx["testKeyboard2"].Layouts[""].FindOrCreateZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1")).SetProperties(31, 32, 33, 34);
            _ctx["testKeyboard2"].Layouts.Add(new VKeyboardLayout("testLayout1"));
            _ctx["testKeyboard2"].Layouts["testLayout1"].FindOrCreateZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1")).SetProperties(25, 26, 27, 28);

            // Copies keyboard1's key, which now holds testMode2 data, into keyboard2's zone, where
            // it becomes index 1.
            repString = _ctx["testKeyboard1"].FindZone("testZone1")[0].Copy();
            VKey.Paste(repString, _ctx["testKeyboard2"].FindZone("testZone1"));

            Assert.IsTrue(_ctx["testKeyboard1"].FindZone("testZone1")[0].Default.DownLabel == _ctx["testKeyboard2"].FindZone("testZone1")[1].Default.DownLabel, "DownLabel doesn't equal");
            // The pasted default height must equal keyboard1's source, not keyboard2's existing
            // key with 330 to 333.
            Assert.IsTrue(_ctx["testKeyboard1"].Layouts[""].FindZone("testZone1")[0].Default.H == _ctx["testKeyboard2"].Layouts[""].FindZone("testZone1")[1].Default.H, "Height of default actualkeylayout doesn't equal");

            //Test for the addition of application project
            Assert.IsNull(_ctx["testKeyboard2"].FindZone("testZone1")[1].Find(new VKeyboardMode("testMode2")), "ActualKey for testMode2 for testKeyboard2 exist but there aren't the mode in keyboard");
            // While keyboard2 has no testMode2, the test expects a layout lookup for it to fall
            // back to the Default object itself rather than return null.
            Assert.IsTrue(_ctx["testKeyboard2"].Layouts[""].FindZone("testZone1")[1].Find(new VKeyboardMode("testMode2")) == _ctx["testKeyboard2"].Layouts[""].FindZone("testZone1")[1].Default, "ActualKeyLayout for testMode2 for testKeyboard2 exist but there aren't the mode in keyboard");
            _ctx["testKeyboard2"].AddMode("testMode2");
            // Once the mode exists on keyboard2, FindOrCreate gives a separate layout entry, which
            // the next assertion checks is no longer Default.
            _ctx["testKeyboard2"].Layouts[""].FindZone("testZone1")[1].FindOrCreate(new VKeyboardMode("testMode2")).SetProperties(34, 234, 32, 23);

            Assert.IsTrue(_ctx["testKeyboard2"].Layouts[""].FindZone("testZone1")[1].Find(new VKeyboardMode("testMode2")) != _ctx["testKeyboard2"].Layouts[""].FindZone("testZone1")[1].Default, "ActualKeyLayout for testMode2 not exist");

            //Third Test should be multimode with different key

            _ctx["testKeyboard2"].FindZone("testZone1")[1].FindOrCreate(new VKeyboardMode("testMode1+testMode2")).DownLabel = "2 Modes";
            // The mode order differs from the line above; the assertions below look up
            // testMode2+testMode1 and expect the label set under testMode1+testMode2, so order
            // inside a combined name is expected not to matter.
            _ctx["testKeyboard2"].Layouts[""].FindZone("testZone1")[1].FindOrCreate(new VKeyboardMode("testMode2+testMode1")).SetProperties(1, 2, 3, 4);

            _ctx["testKeyboard2"].AddMode("testMode3");
            // A three-mode combination, again in a different order from how the modes were added.
            _ctx["testKeyboard2"].FindZone("testZone1")[1].FindOrCreate(new VKeyboardMode("testMode2+testMode1+testMode3")).DownLabel = "3 Modes";
            _ctx["testKeyboard2"].Layouts[""].FindZone("testZone1")[1].FindOrCreate(new VKeyboardMode("testMode2+testMode1+testMode3")).SetProperties(76, 77, 78, 79);

            // Pastes back into keyboard1, whose zone already holds keys 0 and 1, so the copy is
            // expected at index 2.
            repString = _ctx["testKeyboard2"].FindZone("testZone1")[1].Copy();
            VKey.Paste(repString, _ctx["testKeyboard1"].FindZone("testZone1"));

            Assert.IsTrue(_ctx["testKeyboard1"].FindZone("testZone1")[2].Find(new VKeyboardMode("testMode2+testMode1")).DownLabel == "2 Modes", "ActualKey with 2 modes doesn't exist");
            // The combined-mode layout height must survive the round trip from keyboard2 back to
            // keyboard1.
            Assert.IsTrue(_ctx["testKeyboard1"].Layouts[""].FindZone("testZone1")[2].Find(new VKeyboardMode("testMode2+testMode1")).H == _ctx["testKeyboard2"].Layouts[""].FindZone("testZone1")[1].Find(new VKeyboardMode("testMode2+testMode1")).H, "Height of testMode2+testMode1 actualkeylayout doesn't equal");
        }
    }
}
