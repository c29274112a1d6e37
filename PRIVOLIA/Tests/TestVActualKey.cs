/*
 * Checks the label and command defaults of the actual key that a new VKey exposes through Current,
 * once that key sits in a zone of the default keyboard loaded from XML.
 */
using NUnit.Framework;
using System;
using PRIVOLIA;
using PRIVOLIA.Kernel;

namespace PRIVOLIA.Tests
{
	[TestFixture]
	public class TestVActualKey
	{
		private PRIVOLIAContext _ctx;
		private VActualKey _vActualKey;

		[NUnit.Framework.SetUp]
		public void Init()
		{
			_ctx = new PRIVOLIAContext();
			_ctx.LoadDefaultXml();
			VKey k = new VKey();
			_ctx.CurrentKeyboard.FindOrCreateZone("Test").Add(k);
			// The actual key is taken only after the key has joined a zone of the current
			// keyboard, so the tests see the key as it is inside a keyboard.
			_vActualKey = k.Current;
		}

		/// <summary>
		/// Just in case
		/// </summary>
		[Test]
		public void ShouldReturnDownLabel()
		{
			// Expects an empty UpLabel to fall back to the DownLabel value.
			_vActualKey.DownLabel = "Down";
			_vActualKey.UpLabel = string.Empty;
			Assert.IsTrue(_vActualKey.UpLabel.Equals("Down"));
		}

		/// <summary>
		/// The key informations (DownLabel, UpLabel, OnKeyUpCommands, OnKeyDownCommands, Description) must not be null
		/// </summary>
		[Test]
		public void SouldNotBeNull()
		{
			_vActualKey.DownLabel = null;
			Assert.IsTrue(_vActualKey.DownLabel != null);
			_vActualKey.UpLabel = null;
			Assert.IsTrue(_vActualKey.UpLabel!= null);
			_vActualKey.OnKeyDownCommands = null;
			Assert.IsTrue(_vActualKey.OnKeyDownCommands != null);
			_vActualKey.OnKeyUpCommands = null;
			Assert.IsTrue(_vActualKey.OnKeyUpCommands!= null);
			_vActualKey.Description = null;
			Assert.IsTrue(_vActualKey.Description!= null);
			
		}
	}
}
