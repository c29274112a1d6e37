/*
 * Checks that a keyboard raises its mode events and tracks its current mode. Each event test
 * clears a flag, subscribes a handler that only sets that flag, performs the mode operation on the
 * current keyboard of a freshly loaded default context, then asserts that the flag was set.
 */
using NUnit.Framework;
using PRIVOLIA.Kernel;

namespace PRIVOLIA.Tests
{
	[TestFixture]
	public class TestVKeyboardMode
	{
		public TestVKeyboardMode()
		{
		}

		PRIVOLIAContext _ctx;

		/// <summary>
		/// There is one flag per event, and each is set to false at the start of the test that
		/// reads it, because the handlers only ever set them to true.
		/// </summary>
		bool _eventModeAdded;
		bool _eventModeRemoved;
		bool _eventModeRenamed;
		bool _eventModeChanged;
		
		/// <summary>
		/// Each test gets a new context, so handlers attached in one test never fire in another.
		/// </summary>
		[SetUp]
		public void Init(){
			_ctx = new PRIVOLIAContext();
			_ctx.LoadDefaultXml();
		}

		[Test]
		public void ModeAddedEvent(){
			_eventModeAdded = false;
			_ctx.CurrentKeyboard.ModeAdded+=new VKeyboardModeAddedEventHandler(TestVKeyboardMode_ModeAdded);
			_ctx.CurrentKeyboard.AddMode("mode1");
			Assert.IsTrue(_eventModeAdded,"Event ModeAdded doesn't run");
		}

		private void TestVKeyboardMode_ModeAdded(object sender, VKeyboardModeAddedEventArgs e)
		{
			_eventModeAdded = true;
		}

		[Test]
		public void ModeRemovedEvent(){
			_eventModeRemoved = false;
			_ctx.CurrentKeyboard.ModeRemoved+=new VKeyboardModeRemovedEventHandler(TestVKeyboardMode_ModeRemoved);
			// The mode is added first so that RemoveMode has an existing mode to remove.
			_ctx.CurrentKeyboard.AddMode("mode1");
			_ctx.CurrentKeyboard.RemoveMode("mode1");
			Assert.IsTrue(_eventModeRemoved,"Event ModeRemoved doesn't run");
		}

		private void TestVKeyboardMode_ModeRemoved(object sender, VKeyboardModeRemovedEventArgs e)
		{
			_eventModeRemoved = true;
		}

		[Test]
		public void ModeRenamedEvent(){
			_eventModeRenamed = false;
			_ctx.CurrentKeyboard.ModeRenamed+=new VKeyboardModeRenamedEventHandler(TestVKeyboardMode_ModeRenamed);
			_ctx.CurrentKeyboard.AddMode("mode1");
			_ctx.CurrentKeyboard.RenameMode("mode1","mode1b");
			Assert.IsTrue(_eventModeRenamed,"Event ModeRenamed doesn't run");
		}

		private void TestVKeyboardMode_ModeRenamed(object sender, VKeyboardModeRenamedEventArgs e)
		{
			_eventModeRenamed = true;
		}

		[Test]
		public void ModeChangedEvent(){
			_eventModeChanged = false;
			_ctx.CurrentKeyboard.CurrentModeChanged+=new VKeyboardModeEventHandler(TestVKeyboardMode_CurrentModeChanged);
			_ctx.CurrentKeyboard.AddMode("mode1");
			_ctx.CurrentKeyboard.SetCurrentMode("mode1");
			Assert.IsTrue(_eventModeChanged,"Event ModeChanged doesn't run");
		}

		private void TestVKeyboardMode_CurrentModeChanged(object sender, VKeyboardModeEventArgs e)
		{
			_eventModeChanged = true;
		}

		[Test]
		public void CurrentMode(){			
			VKeyboard kbd = new VKeyboard("keyboard1");
			_ctx.Add(kbd);
			_ctx.CurrentKeyboard = kbd;
			_ctx.CurrentKeyboard.AddMode("mode1");
			// Adding a mode does not select it, so the current mode still prints as the default,
			// the empty string.
			Assert.IsTrue(_ctx.CurrentKeyboard.CurrentMode.ToString()=="","The currentmode isn't the default mode here, the mode is : "+_ctx.CurrentKeyboard.CurrentMode.ToString());
			// Calling AddOne on the object returned by CurrentMode is expected to leave the
			// keyboard's current mode unchanged; only SetCurrentMode below switches it.
			_ctx.CurrentKeyboard.CurrentMode.AddOne("mode1");
			Assert.IsTrue(_ctx.CurrentKeyboard.CurrentMode.ToString()=="","The currentmode isn't the default mode here, the mode is : "+_ctx.CurrentKeyboard.CurrentMode.ToString());
			_ctx.CurrentKeyboard.SetCurrentMode("mode1");
			Assert.IsTrue(_ctx.CurrentKeyboard.CurrentMode.ToString()=="mode1","The currentmode isn't 'mode1', the mode is : "+_ctx.CurrentKeyboard.CurrentMode.ToString());
		}
	}
}
