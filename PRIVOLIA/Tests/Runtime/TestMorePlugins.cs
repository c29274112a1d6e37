/*
 * Runs the plugins found in the MorePlugins folder on a new Context for each test: service
 * resolution between implementations, required and optional chains, editors that need a service,
 * stops that throw, and plugins that cannot be built or resolved. Init subscribes to the context
 * Error event before discovery, so every reported error lands in _errors. The start log is a
 * static Log field on the base type of D's instance. Tests change statuses through the plugin
 * manager, then check runnability in Layer.Runnable and Loader.AllRunnables, the order in the log
 * and which implementation a plugin receives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JALDATIX;
using JALDATIX.Kernel;
using JALDATIX.Kernel.Plugin;
using JALDATIX.Plugin;
using NUnit.Framework;

namespace PRIVOLIA.Tests.Runtime
{
    /// <summary>
    /// The plugins of the MorePlugins folder: a service from a contracts assembly with two
    /// implementations and editors that need it, a chain A, B, C, D, a plugin that cannot be
    /// built and one whose reference cannot be resolved.
    /// </summary>
    [TestFixture]
    public class TestMorePlugins : RuntimeTestBase
    {
        /// <summary>
        /// Each id must match a plugin discovered from the MorePlugins folder, since every lookup
        /// goes through _ctx.PluginManager[id].
        /// </summary>
        static readonly Guid ClockA = new Guid( "22222222-0000-0000-0000-000000000001" );
        static readonly Guid ClockB = new Guid( "22222222-0000-0000-0000-000000000002" );
        static readonly Guid Alarm = new Guid( "22222222-0000-0000-0000-000000000003" );
        static readonly Guid AlarmEditor = new Guid( "22222222-0000-0000-0000-000000000004" );
        static readonly Guid D = new Guid( "22222222-0000-0000-0000-000000000005" );
        static readonly Guid C = new Guid( "22222222-0000-0000-0000-000000000006" );
        static readonly Guid B = new Guid( "22222222-0000-0000-0000-000000000007" );
        static readonly Guid A = new Guid( "22222222-0000-0000-0000-000000000008" );
        static readonly Guid Throwing = new Guid( "22222222-0000-0000-0000-000000000009" );
        static readonly Guid ThrowingUser = new Guid( "22222222-0000-0000-0000-000000000010" );
        static readonly Guid Unresolved = new Guid( "22222222-0000-0000-0000-000000000011" );
        static readonly Guid UnresolvedUser = new Guid( "22222222-0000-0000-0000-000000000012" );
        static readonly Guid DEditor = new Guid( "22222222-0000-0000-0000-000000000013" );
        static readonly Guid OptionalC = new Guid( "22222222-0000-0000-0000-000000000014" );
        static readonly Guid OptionalB = new Guid( "22222222-0000-0000-0000-000000000015" );
        static readonly Guid OptionalA = new Guid( "22222222-0000-0000-0000-000000000016" );
        static readonly Guid FaultyStop = new Guid( "22222222-0000-0000-0000-000000000017" );

        List<ContextErrorEventArgs> _errors;
        List<string> _log;

        [SetUp]
        public void Init()
        {
            _errors = new List<ContextErrorEventArgs>();
            _ctx = new Context();
            // Subscribing before Discover lets errors raised during discovery be counted too; the
            // last test expects none.
            _ctx.Error += ( s, e ) => _errors.Add( e );
            _ctx.PluginManager.Discoverer.Discover( new DirectoryInfo( Path.Combine( PluginDirectory, "../MorePlugins" ) ), false );
            // The field is read with a null target, so it is static and outlives each test;
            // clearing it keeps one test's entries out of the next.
            _log = (List<string>)Instance( D ).GetType().BaseType.GetField( "Log" ).GetValue( null );
            _log.Clear();
        }

        ICVKLivePlugin Live( Guid id )
        {
            return _ctx.PluginManager[id].Live;
        }

        bool RunnableInBoth( Guid id )
        {
            // Runnable only if both the layer and the loader agree.
            return Holds( Layer.Runnable, id ) && Holds( Loader.AllRunnables, id );
        }

        [Test]
        public void AServiceFromAContractsAssemblyIsProvided()
        {
            Assert.IsTrue( Live( Alarm ).Start() );
            // Of the two clocks, ClockA is started and given to Alarm, and it starts before Alarm.
            Assert.IsTrue( _log.SequenceEqual( new[] { "ClockA", "Alarm" } ) );
            Assert.IsTrue( Property( Instance( Alarm ), "Clock" ) == Instance( ClockA ) );
        }

        [Test]
        public void AServiceStaysWhileOneImplementationIsLeft()
        {
            _ctx.PluginManager[ClockA].Status = ConfigPluginStatus.Disabled;
            _ctx.PluginManager[D].Status = ConfigPluginStatus.Disabled;
            // With ClockA gone, Alarm stays runnable because ClockB still provides the service.
            Assert.IsTrue( RunnableInBoth( Alarm ) && RunnableInBoth( ClockB ), "a later recompute keeps ClockB" );
            Assert.IsTrue( Live( Alarm ).Start() && _log.SequenceEqual( new[] { "ClockB", "Alarm" } ) );
            Assert.IsTrue( Property( Instance( Alarm ), "Clock" ) == Instance( ClockB ) );

            _ctx.PluginManager[ClockB].Status = ConfigPluginStatus.Disabled;
            // Disabling the last clock removes Alarm and lists IClock once among unavailable
            // services.
            Assert.IsFalse( Holds( Layer.Runnable, Alarm ) || Holds( Loader.AllRunnables, Alarm ) );
            Assert.IsTrue( Loader.ServicesUnavailable.Count( s => s.Info.ServiceFullName == "PRIVOLIA.TestContracts.IClock" ) == 1 );
        }

        [Test]
        public void AnEditorWithAServiceIsOneLoaderInfo()
        {
            // An editor that also needs a service appears once in ExistingPlugins and still
            // exposes its editor info.
            Assert.IsTrue( Loader.ExistingPlugins.Count( p => p.Info.PluginId == AlarmEditor ) == 1 );
            Assert.IsTrue( _ctx.PluginManager[AlarmEditor].LoaderInfo.AsEditorInfo != null );
            Assert.IsTrue( Live( AlarmEditor ).Start() && Live( ClockA ).IsRunning );
            Assert.IsTrue( Property( Instance( AlarmEditor ), "Clock" ) == Instance( ClockA ) );
        }

        [Test]
        public void AnEditorWhoseRequiredServiceGoesIsNotRunnable()
        {
            _ctx.PluginManager[D].Status = ConfigPluginStatus.AutomaticStart;
            _ctx.PluginManager[DEditor].Status = ConfigPluginStatus.AutomaticStart;
            _ctx.PluginManager.AutoStart( false );
            _ctx.PluginManager[ClockA].Status = ConfigPluginStatus.Disabled;
            _ctx.PluginManager[ClockB].Status = ConfigPluginStatus.Disabled;
            // Losing both clocks makes DEditor unrunnable, while D itself keeps running.
            Assert.IsFalse( Holds( Layer.Runnable, DEditor ) || Holds( Loader.AllRunnables, DEditor ) );
            Assert.IsTrue( RunnableInBoth( D ) && Live( D ).IsRunning );

            _ctx.PluginManager[ClockA].Status = ConfigPluginStatus.Manual;
            _log.Clear();
            // With ClockA back, starting DEditor logs only ClockA; D, already running, adds no
            // entry.
            Assert.IsTrue( RunnableInBoth( DEditor ) && Live( DEditor ).Start() && _log.SequenceEqual( new[] { "ClockA" } ) );
            Assert.IsTrue( Property( Instance( DEditor ), "Clock" ) == Instance( ClockA ) );
        }

        [Test]
        public void RequiredAndOptionalPluginsStartDeepestFirst()
        {
            Guid[] dcb = new[] { D, C, B };
            // A's required plugins are listed deepest first, D before C before B, in the loader
            // and in the layer, and start in that order.
            Assert.IsTrue( Loader.AllRunnables.Single( p => p.Info.PluginId == A ).RunningRequired.Select( p => p.Info.PluginId ).SequenceEqual( dcb ) );
            Assert.IsTrue( Layer.Runnable.Single( p => p.Info.PluginId == A ).RunningRequired.Select( p => p.Info.PluginId ).SequenceEqual( dcb ) );
            Assert.IsTrue( Live( A ).Start() && _log.SequenceEqual( new[] { "D", "C", "B", "A" } ) );
            Guid[] optional = new[] { D, OptionalC, OptionalB };
            // Optional requirements follow the same deepest-first order.
            Assert.IsTrue( Layer.Runnable.Single( p => p.Info.PluginId == OptionalA ).RunningOptional.Select( p => p.Info.PluginId ).SequenceEqual( optional ) );
        }

        [Test]
        public void AStopThatThrowsIsAStop()
        {
            int stoped = 0;
            _ctx.PluginManager[FaultyStop].Stoped += ( s, e ) => stoped++;
            Assert.IsTrue( Live( FaultyStop ).Start() );
            Live( FaultyStop ).Stop();
            // The throwing stop still counts: Stoped is raised once, the plugin is stopped, and
            // one error carries the message.
            Assert.IsTrue( stoped == 1 && !Live( FaultyStop ).IsRunning && _errors.Single().Message == "Stop failed." );
        }

        [Test]
        public void PluginsThatCannotBeBuiltOrResolvedAreNotRunnable()
        {
            foreach( Guid id in new[] { Throwing, ThrowingUser, Unresolved, UnresolvedUser } )
            {
                // Neither the broken plugins nor their users are runnable, and no error is raised
                // for them.
                Assert.IsFalse( Holds( Layer.Runnable, id ) || Holds( Loader.AllRunnables, id ) );
                Assert.IsFalse( _ctx.PluginManager.RunnablePlugins.Any( s => s.PluginInfo.PluginId == id ) );
            }
            Assert.IsTrue( _errors.Count == 0 );
        }
    }
}
