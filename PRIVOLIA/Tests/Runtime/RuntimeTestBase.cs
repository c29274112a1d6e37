/*
 * Gives runtime tests a Context that has run plugin discovery on the Plugins folder beside the
 * test assembly. Discover first writes a file that is not an assembly into that folder, then
 * stores the context in _ctx. Loader, Layer and Instance all read _ctx, so they need Discover to
 * have run. The Guid constants repeat the ids from TestPlugins.cs, and the static helpers reach
 * plugin objects by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using JALDATIX.Kernel;
using JALDATIX.Kernel.Plugin;
using JALDATIX.Plugin;
using JALDATIX.Plugin.Loader;

namespace PRIVOLIA.Tests.Runtime
{
    /// <summary>
    /// A context that discovered the test plugins, as a host builds it.
    /// </summary>
    public class RuntimeTestBase
    {
        /// <summary>
        /// Greeting names both GreetingProvider and GreetingProviderOld, since they share this id.
        /// </summary>
        protected static readonly Guid Greeting = new Guid( "11111111-0000-0000-0000-000000000001" );
        protected static readonly Guid GreetingUser = new Guid( "11111111-0000-0000-0000-000000000002" );
        protected static readonly Guid OptionalUser = new Guid( "11111111-0000-0000-0000-000000000003" );
        protected static readonly Guid OrphanUser = new Guid( "11111111-0000-0000-0000-000000000004" );
        protected static readonly Guid GreetingEditor = new Guid( "11111111-0000-0000-0000-000000000005" );
        protected static readonly Guid Configured = new Guid( "11111111-0000-0000-0000-000000000006" );
        protected static readonly Guid Refuser = new Guid( "11111111-0000-0000-0000-000000000007" );
        protected static readonly Guid RefuserUser = new Guid( "11111111-0000-0000-0000-000000000008" );
        protected static readonly Guid FaultyStart = new Guid( "11111111-0000-0000-0000-000000000009" );

        protected Context _ctx;

        protected static string PluginDirectory
        {
            get { return Path.Combine( Path.GetDirectoryName( typeof( RuntimeTestBase ).Assembly.Location ), "Plugins" ); }
        }

        protected Context NewContext()
        {
            return Discover( new Context() );
        }

        protected Context Discover( Context ctx )
        {
            // Every call overwrites this file, and writing it throws if the Plugins folder is
            // missing.
            File.WriteAllText( Path.Combine( PluginDirectory, "NotAnAssembly.dll" ), "This is not an assembly." );
            // _ctx is set before discovery runs, so Loader and Layer read the context that is
            // being discovered.
            _ctx = ctx;
            _ctx.PluginManager.Discoverer.Discover( new DirectoryInfo( PluginDirectory ), false );
            return _ctx;
        }

        internal PluginLoader Loader
        {
            get { return _ctx._pluginManager.PluginLoader; }
        }

        protected IPluginInfoLayer Layer
        {
            get { return _ctx.PluginManager.InfoLayer; }
        }

        protected static bool Holds( System.Collections.Generic.IEnumerable<IPluginInfoExtended> infos, Guid id )
        {
            // This is true if any entry has the id, and false for an empty sequence.
            return infos.Any( p => p.Info.PluginId == id );
        }

        protected static bool Holds( System.Collections.Generic.IEnumerable<IPluginLoaderInfo> infos, Guid id )
        {
            return infos.Any( p => p.Info.PluginId == id );
        }

        /// <summary>
        /// The plugin object that runs for this id.
        /// </summary>
        protected object Instance( Guid id )
        {
            // If Live is not an ICVKLivePluginProxy the cast throws, and if it is null, reading
            // Instance throws.
            return ( (ICVKLivePluginProxy)_ctx.PluginManager[id].Live ).Instance;
        }

        protected static object Property( object o, string name )
        {
            // GetProperty returns null when there is no public property with that name, and the
            // next call then throws.
            return o.GetType().GetProperty( name ).GetValue( o, null );
        }

        protected static System.Collections.Generic.List<string> PluginLog( object plugin )
        {
            // The type is looked up in the plugin's own assembly, so the list returned is the very
            // static field that plugin's Start and Stop write to.
            Type t = plugin.GetType().Assembly.GetType( "PRIVOLIA.TestPlugins.LoggingPlugin" );
            return (System.Collections.Generic.List<string>)t.GetField( "Log" ).GetValue( null );
        }
    }
}
