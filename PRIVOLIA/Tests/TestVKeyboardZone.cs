using System;
using NUnit.Framework;
using PRIVOLIA.Kernel;

namespace PRIVOLIA.Tests
{
	[TestFixture]
	public class TestVKeyboardZone
	{
		PRIVOLIAContext _ctx;

		[SetUp]
		public void Init()
		{
			_ctx = new PRIVOLIAContext();
			_ctx.LoadDefaultXml();
		}

		[Test]
		public void renameKeyboardZone(){
			// A zone name that does not exist yet is created here, so the rename starts from a
			// known name.
			VKeyboardZone vKeyboardZone = _ctx.CurrentKeyboard.FindOrCreateZone("testZone");
            //save the zone name
            string zoneOldName = vKeyboardZone.Name;
            
            //1 : rename a zone by a name that doesn't existe
            
            //1a verify first that the new name isn't the actual name of the zone
			Assert.IsTrue(vKeyboardZone.Name != "testChangeZoneName");
            //1b rename the zone
           bool ret = vKeyboardZone.Rename("testChangeZoneName");
            //1c the name of the zone must be changed
			Assert.IsTrue((vKeyboardZone.Name == "testChangeZoneName") && ret, "the zone was not renamed");
            
            
            //2 : rename a zone by a name that exist
            //2a create a new zone
            VKeyboardZone vKeyboardZone2 = _ctx.CurrentKeyboard.FindOrCreateZone("test");
            //2b rename the zone
          bool ret2 = vKeyboardZone2.Rename("testChangeZoneName");
            //2c the name of the zone must not be changed
                      Assert.IsTrue(vKeyboardZone2.Name =="test"&& !(ret2), "the zone was not renamed");
			
		}

        [Test]
        public void insertVKey()
        {
            VKeyboardZone vKeyboardZone = _ctx.CurrentKeyboard.FindOrCreateZone("testZone");
            //The number of Vkey in the zone must be 0;
            Assert.IsTrue(vKeyboardZone.Count == 0, "the nomber of key is not null");

            //insert 5 keys
            for (int i=0; i< 5; i++)
                vKeyboardZone.Insert(vKeyboardZone.Count, new VKey());
			
            //test
            Assert.IsTrue(vKeyboardZone.Count == 5, "the nomber of key is not 5");

            VKey k = new VKey();
            // Inserting at index 3 pushes the key that was at 3 and later ones back by one, so the
            // new key must be found at index 3.
            vKeyboardZone.Insert(3, k);
            Assert.IsTrue(vKeyboardZone[3] == k, "the third VKey is not the good VKey");



        }

        [Test]
        public void removeVKey()
        {
            VKeyboardZone vKeyboardZone = _ctx.CurrentKeyboard.FindOrCreateZone("testZone");
            //The number of Vkey in the zone must be 0;
            Assert.IsTrue(vKeyboardZone.Count == 0, "the nomber of key is not 0");

            //insert 6 keys
                   
            VKey k = new VKey();
            vKeyboardZone.Insert(vKeyboardZone.Count,k);
            
            for (int i=0; i< 5; i++)
                vKeyboardZone.Insert(vKeyboardZone.Count, new VKey());

            //test
            Assert.IsTrue(vKeyboardZone.Count == 6, "the nomber of key is not 5");

            // Removing by reference takes out only that key, so six keys become five.
            vKeyboardZone.Remove(k);
            Assert.IsTrue(vKeyboardZone.Count == 5, "the nomber of key is not 4");


        }

        [Test]
        public void TestCloneVKeyboardZone()
        {
            _ctx.Add(new VKeyboard("testKeyboard1"));

            //Create a zone
            _ctx["testKeyboard1"].FindOrCreateZone("testZone1");
            //Add a mode and a vkey
            _ctx["testKeyboard1"].AddMode("testMode1");            
            _ctx["testKeyboard1"].FindZone("testZone1").Add(new VKey());

            // A per-mode actual key is created for testMode1 next to the default one, so the copy
            // has to carry both.
            _ctx["testKeyboard1"].FindZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1"));
            _ctx["testKeyboard1"].FindZone("testZone1")[0].Default.DownLabel = "DownLabel1";
            // Layout sizes are set in the default layout and in a second layout so the paste has
            // several layouts to carry over.
            _ctx["testKeyboard1"].Layouts[""].FindOrCreateZone("testZone1")[0].Default.SetProperties(109, 110, 111, 112);
            _ctx["testKeyboard1"].Layouts[""].FindOrCreateZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1")).SetProperties(31, 32, 33, 34);
            //Add layout
            _ctx["testKeyboard1"].Layouts.Add(new VKeyboardLayout("testLayout1"));
            _ctx["testKeyboard1"].Layouts["testLayout1"].FindOrCreateZone("testZone1")[0].FindOrCreate(new VKeyboardMode("testMode1")).SetProperties(25, 26, 27, 28);
                       
            //Create an other keyboard
            _ctx.Add(new VKeyboard("testKeyboard2"));

            //Copy the zone of the first keyboard into the second one
            string s = _ctx["testKeyboard1"].FindZone("testZone1").Copy();
            // Paste rebuilds the zone, with the same name, inside the target keyboard from the
            // string produced by Copy.
            VKeyboardZone.Paste(s, _ctx["testKeyboard2"]);

            //With all a test, the two keyboard must be the same
            Assert.IsTrue(_ctx["testKeyboard1"].FindZone("testZone1").Count == _ctx["testKeyboard2"].FindZone("testZone1").Count, "There aren't the same number of keys");

            // After the paste the default key layout height must match between the two keyboards.
            Assert.IsTrue(_ctx["testKeyboard1"].Layouts[""].FindZone("testZone1")[0].Default.H == _ctx["testKeyboard2"].Layouts[""].FindOrCreateZone("testZone1")[0].Default.H, "Height of default actualkeylayout doesn't equal");        
        }



	}
}
