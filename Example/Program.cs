/*
 * Runs the libraries end to end from the command line. It builds a context with an extra keyboard
 * and presses a key in a chosen mode. It then saves the context to a file, loads that file into a
 * second context, and discovers and auto-starts the plugins of a folder. Each step prints what the
 * objects report; the first argument names the file written and the second the plugin folder.
 */
using System;
using System.IO;
using System.Linq;
using JALDATIX;
using JALDATIX.Kernel.Plugin;
using PRIVOLIA.Kernel;

namespace PRIVOLIA.Example
{
    /// <summary>
    /// Builds a keyboard, presses one of its keys, saves and reloads the context, then runs the
    /// plugins of a folder; it prints what the libraries answer at each step.
    /// </summary>
    static class Program
    {
        static int Main( string[] args )
        {
            // Needs exactly two arguments: a non-empty file path and a folder that already exists.
            // Anything else prints the usage and exits with 2, while a full run exits with 0.
            if( args.Length != 2 || args[0].Length == 0 || !Directory.Exists( args[1] ) )
            {
                Console.Error.WriteLine( "usage: mono PRIVOLIAExample.exe <context file to write> <existing plugin folder>" );
                return 2;
            }
            PRIVOLIAContext ctx = new PRIVOLIAContext();
            // The defaults are loaded before the Example keyboard is added, so the count and
            // current keyboard printed next come from the default set alone.
            ctx.LoadDefaultXml();
            Console.WriteLine( "Default context: {0} keyboard(s), current '{1}'.", ctx.Keyboards.Count, ctx.CurrentKeyboard.Name );

            VKeyboard kb = ctx.Add( new VKeyboard( "Example" ) );
            kb.AddMode( "Shift" );
            VKeyboardZone zone = kb.FindOrCreateZone( "Letters" );
            AddKey( zone, "a", "A" );
            AddKey( zone, "b", "B" );
            Console.WriteLine( "Added keyboard '{0}': modes [{1}], zone '{2}' with {3} keys.", kb.Name, string.Join( ", ", kb.Modes ), zone.Name, zone.Count );

            kb.KeyDown += ( s, e ) => Console.WriteLine( "  KeyDown '{0}' sends [{1}]", e.ActualKey.DownLabel, string.Join( ", ", e.ActualKey.OnKeyDownCommands ) );
            kb.KeyUp += ( s, e ) => Console.WriteLine( "  KeyUp '{0}' sends [{1}]", e.ActualKey.UpLabel, string.Join( ", ", e.ActualKey.OnKeyUpCommands ) );
            kb.KeyPressed += ( s, e ) => Console.WriteLine( "  KeyPressed '{0}'", e.ActualKey.DownLabel );
            Console.WriteLine( "Pressing the first key in mode Shift:" );
            // The mode is switched before the press, and zone[0] is the first key AddKey added.
            // AddKey gave its Shift version the label A, SendKey A on down and Release A on up,
            // against a and SendKey a for the default.
            kb.SetCurrentMode( "Shift" );
            zone[0].Press();

            ctx.ContextSave( args[0] );
            PRIVOLIAContext loaded = new PRIVOLIAContext();
            // A fresh context reads the file back, so the next line shows what came through the
            // round trip. It reaches the keyboard by its name, Example, and joins each key's
            // default and Shift labels with a slash.
            loaded.ContextLoad( args[0] );
            VKeyboardZone back = loaded["Example"].FindZone( "Letters" );
            Console.WriteLine( "Saved to {0} and loaded back: {1} keyboard(s); 'Example' has modes [{2}], current mode '{3}', keys [{4}].",
                args[0], loaded.Keyboards.Count, string.Join( ", ", loaded["Example"].Modes ), loaded["Example"].CurrentMode,
                string.Join( ", ", back.Keys.Select( k => k.Default.DownLabel + "/" + k.Find( new VKeyboardMode( "Shift" ) ).DownLabel ) ) );

            // Subscribed before discovery and start, so errors this event reports during them get
            // printed.
            ctx.Error += ( s, e ) => Console.WriteLine( "  Error from {0}: {1}", e.Source, e.Message );
            IPluginManager plugins = ctx.PluginManager;
            // false keeps the search to the folder itself, without its subfolders.
            plugins.Discoverer.Discover( new DirectoryInfo( args[1] ), false );
            Console.WriteLine( "Discovered {0} plugin(s) and {1} service(s) in {2}; {3} runnable.",
                plugins.Discoverer.Plugins.Count, plugins.Discoverer.Services.Count, args[1], plugins.InfoLayer.Runnable.Count );
            foreach( IAssemblyInfo a in plugins.Discoverer.AllAssemblies.Where( a => a.LoadError != null ) )
            {
                Console.WriteLine( "  {0} is not loaded: {1}", Path.GetFileName( a.FileName ), a.LoadError );
            }
            // ToList copies the runnable stubs first, so the loop walks a fixed set while it
            // changes their statuses.
            foreach( PRIVOLIAPluginStub p in plugins.RunnablePlugins.ToList() ) p.Status = ConfigPluginStatus.AutomaticStart;
            Console.WriteLine( "Auto-starting the runnable plugins:" );
            plugins.AutoStart( false );
            foreach( PRIVOLIAPluginStub p in plugins.Plugins.OrderBy( p => p.PluginInfo.PublicName ) )
            {
                // A stub with no live plugin prints as stopped with the note "not runnable". A
                // live one whose LastError is null gets no note at all.
                bool runs = p.Live != null && p.Live.IsRunning;
                string error = p.Live == null ? "not runnable" : p.Live.LastError;
                Console.WriteLine( "  {0,-14} {1,-16} {2}{3}", p.PluginInfo.PublicName, p.Status, runs ? "running" : "stopped", error != null ? " (" + error + ")" : "" );
            }
            return 0;
        }

        /// <summary>
        /// Adds the key to the zone, then gives its default version the plain label and a SendKey
        /// command. Its Shift version, created if absent, gets the other label with a SendKey
        /// command on down and a Release command on up. For a and A that gives SendKey a, SendKey A
        /// and Release A.
        /// </summary>
        static void AddKey( VKeyboardZone zone, string label, string shiftLabel )
        {
            VKey k = new VKey();
            zone.Add( k );
            k.Default.DownLabel = label;
            k.Default.OnKeyDownCommands.Add( "SendKey " + label );
            VActualKey shifted = k.FindOrCreate( new VKeyboardMode( "Shift" ) );
            shifted.DownLabel = shiftLabel;
            shifted.OnKeyDownCommands.Add( "SendKey " + shiftLabel );
            shifted.OnKeyUpCommands.Add( "Release " + shiftLabel );
        }
    }
}
