/*
 * Tests the live lifecycle of plugins in a context: starting with dependencies, refusals and start
 * errors, stopping and disabling, configuration delivery, editors and their panels, categories,
 * and plugin data saved and loaded with the context. Init gives each test a new context and
 * empties the start/stop log reached through the Greeting instance, so each assertion sees only
 * the test's own entries. AutoStart sets every given stub to AutomaticStart before one AutoStart
 * call on the plugin manager. Stub and Dictionary are shortcuts into _ctx. Tests check log order,
 * the Live state of stubs, and fields read by reflection from plugin instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using JALDATIX;
using JALDATIX.Kernel;
using JALDATIX.Kernel.Config;
using JALDATIX.Kernel.Plugin;
using NUnit.Framework;
using PRIVOLIA.Kernel;
using PRIVOLIA.Kernel.SharedDictionary;

namespace PRIVOLIA.Tests.Runtime
{
    [TestFixture]
    public class TestLivePlugins : RuntimeTestBase
    {
        /// <summary>
        /// Entries read as "Start X" or "Stop X"; their order is what proves which plugin started
        /// or stopped first.
        /// </summary>
        List<string> _log;

        [SetUp]
        public void Init()
        {
            NewContext();
            // Setup itself can already write to the log, so it is cleared here and counts such as
            // the three entries in the first test start from zero.
            _log = PluginLog( Instance( Greeting ) );
            _log.Clear();
        }

        PRIVOLIAPluginStub Stub( Guid id )
        {
            return _ctx.PluginManager[id];
        }

        void AutoStart( params Guid[] ids )
        {
            // All statuses are set before the single manager call, so every listed plugin is
            // auto-started in the same pass.
            foreach( Guid id in ids ) Stub( id ).Status = ConfigPluginStatus.AutomaticStart;
            _ctx.PluginManager.AutoStart( false );
        }

        SharedDictionary Dictionary
        {
            // Values are added under a key object (context, config manager, plugin manager,
            // keyboard or key) and a plugin id; each key object feeds a different layer of a
            // plugin's Config.
            get { return _ctx._pluginManager.ConfigManager.SharedDictionary; }
        }

        [Test]
        public void AutoStartStartsRequiredPluginsFirst()
        {
            int started = 0;
            Stub( GreetingUser ).Started += ( s, e ) => started++;
            AutoStart( GreetingUser, OptionalUser );
            // The provider must be the first entry even though both users are started;
            // OptionalUser makes no difference to that order.
            Assert.IsTrue( _log.IndexOf( "Start GreetingProvider" ) == 0 && _log.Contains( "Start GreetingUser" ) && _log.Contains( "Start OptionalUser" ) );
            // Three entries means provider, GreetingUser and OptionalUser; a second provider start
            // would make four.
            Assert.IsTrue( _log.Count == 3, "the provider starts once" );
            Assert.IsTrue( Stub( Greeting ).Live.IsRunning && started == 1 );
            Assert.IsTrue( Property( Instance( GreetingUser ), "Greeting" ) == Instance( Greeting ) );
        }

        [Test]
        public void RefusedStartIsReported()
        {
            AutoStart( RefuserUser );
            // Refuser declines to start, so the plugin that requires it cannot run either; its
            // error wraps the refusal text, and Refuser stays unstartable.
            Assert.IsFalse( Stub( Refuser ).Live.IsRunning || Stub( RefuserUser ).Live.IsRunning );
            Assert.IsTrue( Stub( Refuser ).Live.LastError == "Not today." );
            Assert.IsTrue( Stub( RefuserUser ).Live.LastError == "Plugin Refuser failed to start: Not today." );
            Assert.IsFalse( Stub( Refuser ).Live.CanStart() );
        }

        [Test]
        public void StopAndDisableStopTheDependants()
        {
            AutoStart( GreetingUser );
            // Stopping only the provider leaves its running user alone; disabling, below, is what
            // brings the user down.
            Stub( Greeting ).Live.Stop();
            Assert.IsFalse( Stub( Greeting ).Live.IsRunning );
            Assert.IsTrue( Stub( GreetingUser ).Live.IsRunning, "still runnable: its dependants run on" );
            Assert.IsTrue( Stub( Greeting ).Live.Start() );

            object user = Instance( GreetingUser );
            Stub( Greeting ).Status = ConfigPluginStatus.Disabled;
            // The user's stop is the last entry, after the provider's, and afterwards the user
            // loses its Greeting reference and its Live proxy.
            Assert.IsTrue( _log.Last() == "Stop GreetingUser" && _log.Contains( "Stop GreetingProvider" ) );
            Assert.IsTrue( Property( user, "Greeting" ) == null && Stub( GreetingUser ).Live == null );
            // A disabled provider drops out of both the layer's and the loader's runnable sets.
            Assert.IsFalse( Holds( Layer.Runnable, Greeting ) || Holds( Loader.AllRunnables, Greeting ) );
        }

        [Test]
        public void ReEnabledProviderRunsBeforeItsUser()
        {
            int stoped = 0;
            Stub( GreetingUser ).Stoped += ( s, e ) => stoped++;
            AutoStart( GreetingUser );
            Stub( Greeting ).Status = ConfigPluginStatus.Disabled;
            Assert.IsTrue( stoped == 1, "stoped when its provider goes" );
            // Moving back to Manual makes the pair runnable again, with Greeting as GreetingUser's
            // only running requirement.
            Stub( Greeting ).Status = ConfigPluginStatus.Manual;
            Assert.IsTrue( Holds( Layer.Runnable, GreetingUser ) && Holds( Loader.AllRunnables, Greeting ) && Holds( Loader.AllRunnables, GreetingUser ) );
            Assert.IsTrue( Stub( Greeting ).LoaderInfo.IsRunnable && Stub( GreetingUser ).LoaderInfo.RunningRequired.Single().Info.PluginId == Greeting );
            _log.Clear();
            // Starting the user alone starts the provider first, and the Stoped handler is not
            // raised again.
            Assert.IsTrue( Stub( GreetingUser ).Live.Start() && _log.SequenceEqual( new[] { "Start GreetingProvider", "Start GreetingUser" } ) );
            Assert.IsTrue( stoped == 1, "and nothing later" );
        }

        [Test]
        public void DisablingTheEditedPluginStopsItsEditor()
        {
            ICVKLivePlugin editor = Stub( GreetingEditor ).Live;
            // The editor is started directly; disabling the plugin it edits must stop it without
            // raising a context error.
            Assert.IsTrue( editor.Start() );
            ContextErrorEventArgs error = null;
            _ctx.Error += ( s, e ) => error = e;
            Stub( Greeting ).Status = ConfigPluginStatus.Disabled;
            Assert.IsTrue( !editor.IsRunning && error == null );
        }

        [Test]
        public void OnlyTheCurrentInstanceHearsItsConfiguration()
        {
            object old = Instance( Configured );
            // Disable then Manual yields a new instance; the old one must receive no configuration
            // change, the current one exactly one.
            Stub( Configured ).Status = ConfigPluginStatus.Disabled;
            Stub( Configured ).Status = ConfigPluginStatus.Manual;
            Dictionary.Add( _ctx, Configured, "Size", 1 );
            Assert.IsTrue( ( (List<IConfigEntry>)old.GetType().GetField( "Changes" ).GetValue( old ) ).Count == 0 );
            object current = Instance( Configured );
            Assert.IsTrue( ( (List<IConfigEntry>)current.GetType().GetField( "Changes" ).GetValue( current ) ).Count == 1 );
        }

        [Test]
        public void ContextAndConfigurationReachPlugins()
        {
            ICVKLivePlugin live = Stub( Configured ).Live;
            object plugin = Instance( Configured );
            // The plugin's Proxy, HostContext and Configuration properties are set to its live
            // proxy, the context and the proxy's Config.
            Assert.IsTrue( Property( plugin, "Proxy" ) == live && Property( plugin, "HostContext" ) == _ctx && Property( plugin, "Configuration" ) == live.Config );
            Assert.IsTrue( Property( Instance( GreetingEditor ), "EditedProxy" ) == Stub( Greeting ).Live );

            Dictionary.Add( _ctx, Configured, "Size", 12 );
            Dictionary.Add( _ctx._pluginManager.ConfigManager, Configured, "Name", "user" );
            // The context key fills Context, the config manager key fills User, and the plugin
            // manager key fills Machine.
            Dictionary.Add( _ctx._pluginManager, Configured, "Name", "machine" );
            Assert.IsTrue( (int)live.Config.Context["Size"] == 12 && (string)live.Config.User["Name"] == "user" && (string)live.Config.Machine["Name"] == "machine" );
            // For an object with no value of its own (the test fixture), "Name" resolves to the
            // user value, not the machine one.
            Assert.IsTrue( (int)live.Config.FindClosestValue( "Size", _ctx ) == 12 && (string)live.Config.FindClosestValue( "Name", this ) == "user" );

            live.Start();
            Dictionary.Add( _ctx, Greeting, "Size", 1 );
            Dictionary.Add( _ctx, Configured, "Size", 13 );
            // Four changes: the three writes above plus 13, while the Greeting write at 138 is
            // left out; Declared holds only "Size".
            var changes = (List<IConfigEntry>)plugin.GetType().GetField( "Changes" ).GetValue( plugin );
            var declared = (List<IConfigEntry>)plugin.GetType().GetField( "Declared" ).GetValue( plugin );
            Assert.IsTrue( changes.Count == 4 && changes.Last().Value.Equals( 13 ), "the other plugin's change is not seen" );
            Assert.IsTrue( declared.Count == 1 && declared[0].Key == "Size" );
        }

        [Test]
        public void EditorsCreateTheirPanels()
        {
            PRIVOLIAPluginStub editor = _ctx.PluginManager.GetEditorPlugins( ConfigTypeDescriptor.Keyboard ).Single();
            // The editor is listed for the Keyboard descriptor only; asking for Key gives none.
            Assert.IsTrue( editor.PluginInfo.PluginId == GreetingEditor && _ctx.PluginManager.GetEditorPlugins( ConfigTypeDescriptor.Key ).Count == 0 );
            Assert.IsTrue( editor.Edition.CreatePanel( new[] { "Keyboard" }, "kb" ).Name == "Keyboard kb" );
            Assert.IsTrue( editor.Edition.EditedPluginConfig == Stub( Greeting ).Live.Config );

            ContextErrorEventArgs error = null;
            _ctx.Error += ( s, e ) => error = e;
            // A null second argument makes the editor throw; a panel whose first control is red is
            // still returned, and the NullReferenceException is raised on the context with the
            // editor as source.
            Panel failed = editor.Edition.CreatePanel( new[] { "Keyboard" }, null );
            Assert.IsTrue( failed.Controls[0].BackColor == Color.Red );
            Assert.IsTrue( error != null && error.Source == Instance( GreetingEditor ) && error.Exception is NullReferenceException );
        }

        [Test]
        public void CategoriesListTheirPlugins()
        {
            ICategoryManager categories = _ctx.PluginManager.CategoryManager;
            // Both the category names and the plugins in Greeting are compared in a set order.
            Assert.IsTrue( categories.Categories.SequenceEqual( new[] { "Greeting", "Users" } ) );
            Assert.IsTrue( categories.PluginsOf( "Greeting" ).Select( p => p.Info.PluginId ).OrderBy( g => g ).SequenceEqual( new[] { Greeting, GreetingUser } ) );
        }

        [Test]
        public void StartErrorReachesTheContext()
        {
            ContextErrorEventArgs error = null;
            _ctx.Error += ( s, e ) => error = e;
            // FaultyStart's failure reaches the context Error event with its message and leaves it
            // stopped.
            AutoStart( FaultyStart );
            Assert.IsTrue( error.Source == Instance( FaultyStart ) && error.Message == "Start failed." );
            Assert.IsFalse( Stub( FaultyStart ).Live.IsRunning );
        }

        [Test]
        public void ClosestValueOfAnActualKey()
        {
            // A second context with the default XML gives a current keyboard to which a key can be
            // added.
            PRIVOLIAContext ctx = new PRIVOLIAContext();
            ctx.LoadDefaultXml();
            Discover( ctx );
            VKey key = new VKey();
            ctx.CurrentKeyboard.FindOrCreateZone( "Zone" ).Add( key );
            IPluginConfigAccessor config = Stub( Configured ).Live.Config;
            Dictionary.Add( ctx.CurrentKeyboard, Configured, "Color", "blue" );
            // With only a keyboard value, the key finds "blue"; once the key has its own value,
            // "red" wins.
            Assert.IsTrue( (string)config.FindClosestValue( "Color", key.Current ) == "blue" );
            Dictionary.Add( key, Configured, "Color", "red" );
            Assert.IsTrue( (string)config.FindClosestValue( "Color", key.Current ) == "red" );
        }

        [Test]
        public void ClosestValueOfAKeyConsultsItsZone()
        {
            PRIVOLIAContext ctx = new PRIVOLIAContext();
            ctx.LoadDefaultXml();
            Discover( ctx );
            VKeyboardZone zone = ctx.CurrentKeyboard.FindOrCreateZone( "Zone" );
            VKey key = new VKey();
            zone.Add( key );
            IPluginConfigAccessor config = Stub( Configured ).Live.Config;
            // A value set through the config indexer on the zone is found from both the key and
            // key.Current.
            config[zone]["Color"] = "green";
            Assert.IsTrue( (string)config.FindClosestValue( "Color", key ) == "green" && (string)config.FindClosestValue( "Color", key.Current ) == "green" );
        }

        [Test]
        public void LoadingReplacesPluginDataAndASetValueIsSaved()
        {
            PRIVOLIAContext ctx = new PRIVOLIAContext();
            ctx.LoadDefaultXml();
            Discover( ctx );
            // File 0 holds no Watch value, file 1 holds "old", and file 2 is rewritten by both
            // halves of the test.
            string p = System.IO.Path.Combine( TestBase.TestFolder, "PRIVOLIATests.PluginData" );
            ctx.ContextSave( p + "0.xml" );
            Dictionary.Add( ctx, Configured, "Watch", "old" );
            ctx.ContextSave( p + "1.xml" );
            Stub( Configured ).Status = ConfigPluginStatus.Disabled;
            ctx.ContextLoad( p + "1.xml" );
            ctx.ContextLoad( p + "0.xml" );
            ctx.ContextSave( p + "2.xml" );
            // Loading 0 after 1 while the plugin is disabled must drop Watch, so the saved file no
            // longer contains it.
            Assert.IsFalse( System.IO.File.ReadAllText( p + "2.xml" ).Contains( "Watch" ), "a load replaces the plugin data" );

            ctx.ContextLoad( p + "1.xml" );
            Stub( Configured ).Status = ConfigPluginStatus.Manual;
            Stub( Configured ).Live.Config.Context["Watch"] = "new";
            ctx.ContextSave( p + "2.xml" );
            ( (PRIVOLIAContext)Discover( new PRIVOLIAContext() ) ).ContextLoad( p + "2.xml" );
            // Setting "new" through Context after reloading file 1 is saved and read back in a
            // fresh context.
            Assert.IsTrue( (string)Dictionary.GetFinalDictionary( _ctx, Configured )["Watch"] == "new" );
        }
    }
}
