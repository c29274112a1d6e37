/*
 * Checks that a CommandSentEventArgs built from a sending event keeps its command and its Canceled
 * flag.
 */
using NUnit.Framework;
using PRIVOLIA.Plugins;

namespace PRIVOLIA.Tests.Plugins
{
    [TestFixture]
    public class TestEvents
    {
        [Test]
        public void CommandSentCopiesTheSendingEvent()
        {
            CommandSendingEventArgs sending = new CommandSendingEventArgs( "Ctrl+C" );
            sending.Canceled = true;
            CommandSentEventArgs sent = new CommandSentEventArgs( sending );
            Assert.IsTrue( sent.Command == "Ctrl+C" && sent.Canceled );
        }
    }
}
