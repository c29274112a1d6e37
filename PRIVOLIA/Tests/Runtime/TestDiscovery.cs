/*
 * Runs NUnit tests on plugin discovery and on the sets that the info layer and the loader build
 * from it, using RuntimeTestBase. SetUp builds a fresh context before each test, so status changes
 * stay within one test, while the Plugins folder and the static logs are shared. The tests check
 * what discovery records (ids, versions, services, references and a file that fails to load), then
 * how the runnable sets react to disabling a plugin. Later tests check how required and optional
 * dependencies are linked both ways, how the loader picks service implementations and editors, how
 * ServiceLoaderInfo keeps its list, and that a cancelled recompute leaves the sets unchanged.
 */
using System;
using System.IO;
using System.Linq;
using JALDATIX;
using JALDATIX.Kernel.Plugin;
using JALDATIX.Plugin;
using JALDATIX.Plugin.Loader;
using NUnit.Framework;

namespace PRIVOLIA.Tests.Runtime
{
    [TestFixture]
    public class TestDiscovery : RuntimeTestBase
    {
        [SetUp]
        public void Init()
        {
            // NewContext stores the new context in _ctx, and every test below reads it through
            // Layer, Loader or _ctx.
            NewContext();
        }

        [Test]
        public void DiscoveryListsPluginsServicesAndReferences()
        {
            IPluginDiscoverer d = _ctx.PluginManager.Discoverer;
            // TestPlugins.cs has ten plugin classes, but GreetingProvider and GreetingProviderOld
            // share id 1, which gives nine entries.
            Assert.IsTrue( d.Plugins.Count == 9, "one entry per plugin id" );
            IPluginInfoExtended greeting = Layer.Existing.Single( p => p.Info.PluginId == Greeting );
            Assert.IsTrue( greeting.Info.PublicName == "Greeting" && greeting.Info.Version == new Version( 1, 0 ) );
            Assert.IsTrue( Layer.OldVersions.Single().Info.Version == new Version( 0, 9 ) );
            // Both versions implement IGreetingService, yet only one implementation is listed, and
            // it carries Greeting's id.
            Assert.IsTrue( d.Services.Any( s => s.Service.Name == "IGreetingService" && s.Implementations.Single().PluginId == Greeting ) );
            IServiceReferenceInfo r = Layer.Existing.Single( p => p.Info.PluginId == GreetingUser ).ServiceReferences.Single();
            // Running here comes from the Service attribute on GreetingUser.Greeting.
            Assert.IsTrue( r.PropertyName == "Greeting" && r.ResolvedType.Name == "IGreetingService" && r.Requirements == PluginRequirements.Running );
            IAssemblyInfo bad = d.AllAssemblies.Single( a => Path.GetFileName( a.FileName ) == "NotAnAssembly.dll" );
            // NotAnAssembly.dll is the file Discover writes, so it must be listed with a load
            // error and with nothing found in it.
            Assert.IsTrue( bad.LoadError != null && !bad.HasPluginsOrServices );
            MemoryStream m = new MemoryStream();
            ( (PRIVOLIAPluginAssemblyInfo)greeting.AssemblyInfo ).Serialize( new BinaryWriter( m ) );
            Assert.IsTrue( m.Length > 0, "a loaded assembly serializes" );
        }

        [Test]
        public void RunnableSetsFollowRequirementsAndStatuses()
        {
            Assert.IsFalse( Holds( Layer.Runnable, OrphanUser ) || Holds( Loader.AllRunnables, OrphanUser ), "its required service has no implementation" );
            Assert.IsTrue( Holds( Layer.Runnable, GreetingEditor ) && Holds( Loader.EditorsRunnable, GreetingEditor ) );
            // OrphanUser is not runnable, so it has no live plugin, and Edition is expected to be
            // null.
            Assert.IsTrue( _ctx.PluginManager[OrphanUser].Edition == null, "no live plugin, no edition" );
            _ctx.PluginManager[GreetingEditor].Status = ConfigPluginStatus.Disabled;
            Assert.IsFalse( Holds( Layer.Runnable, GreetingEditor ) || Holds( Loader.AllRunnables, GreetingEditor ), "a disabled editor" );

            // Disabling Greeting takes down three ids: Greeting itself, GreetingUser through its
            // Running reference, and GreetingEditor as the editor of Greeting.
            _ctx.PluginManager[Greeting].Status = ConfigPluginStatus.Disabled;
            foreach( Guid id in new[] { Greeting, GreetingUser, GreetingEditor } )
            {
                Assert.IsTrue( Holds( Layer.NotRunnable, id ) && !Holds( Loader.AllRunnables, id ), "disabled, or depends on a disabled plugin" );
            }
            // OptionalUser only uses TryStart on the same service, so it stays runnable.
            Assert.IsTrue( Holds( Layer.Runnable, OptionalUser ) && Holds( Loader.AllRunnables, OptionalUser ), "an optional reference does not block" );
        }

        [Test]
        public void RequiredPluginsComeFirstAndDependantsStop()
        {
            IPluginInfoExtended user = Layer.Runnable.Single( p => p.Info.PluginId == GreetingUser );
            Assert.IsTrue( user.RunningRequired.Single().Info.PluginId == Greeting );
            IPluginInfoExtended greeting = Layer.Runnable.Single( p => p.Info.PluginId == Greeting );
            // Greeting's StopRequired holds only GreetingUser, not OptionalUser, because the
            // optional reference does not count here.
            Assert.IsTrue( greeting.StopRequired.Single().Info.PluginId == GreetingUser );
            // == compares references, so the optional link must be the same object as the runnable
            // Greeting entry.
            Assert.IsTrue( Layer.Runnable.Single( p => p.Info.PluginId == OptionalUser ).RunningOptional.Single() == greeting );

            IPluginLoaderInfo loaderUser = Loader.AllRunnables.Single( p => p.Info.PluginId == GreetingUser );
            Assert.IsTrue( loaderUser.RunningRequired.Single().Info.PluginId == Greeting );
            // The loader's sets mirror the info layer: GreetingUser requires Greeting, and
            // Greeting lists that same loader entry as stopped with it.
            Assert.IsTrue( Loader.AllRunnables.Single( p => p.Info.PluginId == Greeting ).StoppedRequired.Single() == loaderUser );
        }

        [Test]
        public void LoaderChoosesServicesAndEditors()
        {
            Assert.IsTrue( Loader.ServicesAvailables.Any( s => s.Info.ServiceFullName == "PRIVOLIA.TestPlugins.IGreetingService" ) );
            IServiceLoaderInfo missing = Loader.ServicesUnavailable.Single( s => s.Info.ServiceFullName == "PRIVOLIA.TestPlugins.IMissingService" );
            Assert.IsTrue( missing.Implementations.Count == 0 );
            string greetingService = Loader.ServicesAvailables.Single( s => s.Info.ServiceFullName == "PRIVOLIA.TestPlugins.IGreetingService" ).Info.AssemblyQualifiedName;
            // The implementation is found by the service's assembly-qualified name, not by its
            // short name.
            Assert.IsTrue( Loader.GetServiceImplementation( greetingService ).Info.PluginId == Greeting );
            _ctx.PluginManager[Refuser].Status = ConfigPluginStatus.Disabled;
            // The Refuser status change is unrelated to the editor, and after it GreetingEditor
            // must appear exactly once for "Keyboard".
            Assert.IsTrue( Loader.RunnableEditorsFor( new[] { "Keyboard" } ).Single().Info.PluginId == GreetingEditor, "once after a recompute" );
            // GreetingEditor offers Context and Keyboard only, so "Key" matches no editor.
            Assert.IsTrue( Loader.RunnableEditorsFor( new[] { "Key" } ).Count == 0 );
        }

        [Test]
        public void AServiceKeepsItsImplementationsAndTellsAMissingType()
        {
            // Any three runnables will do, but there must be at least three or the indexing
            // throws.
            IPluginLoaderInfo[] p = Loader.AllRunnables.Take( 3 ).ToArray();
            // Nulls are passed because only the implementation list is tested with this instance.
            ServiceLoaderInfo s = new ServiceLoaderInfo( null, null );
            s.AddImplementation( p[0] );
            s.AddImplementation( p[1] );
            s.RemoveImplementation( p[0] );
            s.AddImplementation( p[2] );
            // Removing p[0] keeps p[1] where it was, and p[2] is appended after it.
            Assert.IsTrue( s.Implementations.SequenceEqual( new[] { p[1], p[2] } ) );

            // The test assembly's info is paired with a type that the assertion message says this
            // assembly does not contain.
            ServiceInfo info = new ServiceInfo( PRIVOLIAPluginAssemblyInfo.DoProcess( new FileInfo( GetType().Assembly.Location ) ), typeof( IPluginLoader ) );
            s = new ServiceLoaderInfo( info, new AssemblyLoaderInfo( info.AssemblyInfo ) );
            Assert.IsTrue( !s.EnsureTypeLoaded() && s.ErrorMessage != null, "the assembly has no such type" );
        }

        [Test]
        public void CancelledRecomputeKeepsTheSets()
        {
            int before = Loader.AllRunnables.Count;
            // This handler cancels every recompute on this loader for the rest of the test.
            Loader.RecomputingRunnables += ( s, e ) => e.Cancel = true;
            using( IPluginLoaderConfigurationWriter w = Loader.AcquireConfigWriter() )
            {
                // The status change from Manual to Disabled would normally drop GreetingUser, but
                // the recompute it triggers is cancelled.
                w.ChangePluginStatus( GreetingUser, ConfigPluginStatus.Manual, ConfigPluginStatus.Disabled );
            }
            // The count is unchanged and GreetingUser is still listed, so the cancelled recompute
            // changed nothing.
            Assert.IsTrue( Loader.AllRunnables.Count == before && Holds( Loader.AllRunnables, GreetingUser ) );
        }
    }
}
