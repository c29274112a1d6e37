/*
 * Declares the plugins that the runtime tests discover in the Plugins folder, each covering one
 * case for the loader. Two classes share one plugin id with versions 1.0 and 0.9, and other
 * plugins cover a required reference, an optional one, one with no provider, an editor, a
 * configured plugin, a refusal to start and a Start that throws. All plugins derive from
 * LoggingPlugin, so their starts and stops land in one static list, which
 * RuntimeTestBase.PluginLog reaches by reflection.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JALDATIX;
using JALDATIX.Kernel.Config;
using JALDATIX.Kernel.Plugin;
using JALDATIX.Model;

namespace PRIVOLIA.TestPlugins
{
    public interface IGreetingService : ICKService
    {
    }

    /// <summary>
    /// No class implements IMissingService, so OrphanUser's required reference cannot be met.
    /// </summary>
    public interface IMissingService : ICKService
    {
    }

    public interface IRefusedService : ICKService
    {
    }

    /// <summary>
    /// Writes each start and stop in a log that the tests read.
    /// </summary>
    public abstract class LoggingPlugin : PRIVOLIAPluginBase
    {
        /// <summary>
        /// This list is static and separate from LoggedPlugin.Log, and it holds entries such as
        /// "Start Refuser" or "Stop GreetingUser". Nothing here clears it, so entries add up across
        /// tests.
        /// </summary>
        public static readonly List<string> Log = new List<string>();

        public override void Start()
        {
            Log.Add( "Start " + GetType().Name );
        }

        public override void Stop()
        {
            Log.Add( "Stop " + GetType().Name );
        }
    }

    /// <summary>
    /// This shares its id and public name with GreetingProviderOld, and its Version of 1.0 makes it
    /// the newer entry, while 0.9 becomes the old version.
    /// </summary>
    [PRIVOLIAPluginInfo( "{11111111-0000-0000-0000-000000000001}", PublicName = "Greeting", Version = "1.0", Categories = new[] { "Greeting" } )]
    public class GreetingProvider : LoggingPlugin, IGreetingService
    {
    }

    /// <summary>
    /// This is the older version of id 1 and has no Categories, so only the 1.0 entry carries the
    /// "Greeting" category.
    /// </summary>
    [PRIVOLIAPluginInfo( "{11111111-0000-0000-0000-000000000001}", PublicName = "Greeting", Version = "0.9" )]
    public class GreetingProviderOld : LoggingPlugin, IGreetingService
    {
    }

    [PRIVOLIAPluginInfo( "{11111111-0000-0000-0000-000000000002}", PublicName = "GreetingUser", Version = "1.0", Categories = new[] { "Greeting", "Users" } )]
    public class GreetingUser : LoggingPlugin
    {
        [Service( PluginRequirements.Running )]
        public IGreetingService Greeting { get; set; }
    }

    [PRIVOLIAPluginInfo( "{11111111-0000-0000-0000-000000000003}", PublicName = "OptionalUser", Version = "1.0" )]
    public class OptionalUser : LoggingPlugin
    {
        /// <summary>
        /// The service here is the same one that GreetingUser requires, but TryStart keeps this
        /// plugin runnable when Greeting is disabled.
        /// </summary>
        [Service( PluginRequirements.TryStart )]
        public IGreetingService Greeting { get; set; }
    }

    [PRIVOLIAPluginInfo( "{11111111-0000-0000-0000-000000000004}", PublicName = "OrphanUser", Version = "1.0" )]
    public class OrphanUser : LoggingPlugin
    {
        [Service( PluginRequirements.Running )]
        public IMissingService Missing { get; set; }
    }

    /// <summary>
    /// Edits the greeting plugin; fails to build a panel for a null object.
    /// </summary>
    [PRIVOLIAPluginEditorInfo( "{11111111-0000-0000-0000-000000000005}", PublicName = "GreetingEditor", Version = "1.0",
        EditorOf = "{11111111-0000-0000-0000-000000000001}", AvailableTypes = ConfigTypeDescriptor.Context | ConfigTypeDescriptor.Keyboard )]
    public class GreetingEditor : PRIVOLIAPluginEditorBase
    {
        public IPluginConfigAccessor EditedConfiguration { get; set; }

        public override Panel CreatePanel( ConfigTypeDescriptor type, object o )
        {
            Panel p = new Panel();
            // The name is the type name, a space, then o.ToString(), for example "Keyboard kb" for
            // ConfigTypeDescriptor.Keyboard and an object whose text is "kb". A null o throws
            // here.
            p.Name = type.ToString() + " " + o.ToString();
            return p;
        }
    }

    /// <summary>
    /// Receives the context and its configuration, and records the configuration changes.
    /// </summary>
    [PRIVOLIAPluginInfo( "{11111111-0000-0000-0000-000000000006}", PublicName = "Configured", Version = "1.0" )]
    public class ConfiguredPlugin : LoggingPlugin
    {
        /// <summary>
        /// Changes is filled through the base hook OnConfigChanged, and Declared through the public
        /// OnConfigurationChanged, so each list shows which path delivered an entry.
        /// </summary>
        public readonly List<IConfigEntry> Changes = new List<IConfigEntry>();
        public readonly List<IConfigEntry> Declared = new List<IConfigEntry>();

        public IContext HostContext { get; set; }

        public IPluginConfigAccessor Configuration { get; set; }

        public void OnConfigurationChanged( IConfigEntry e )
        {
            Declared.Add( e );
        }

        protected override void OnConfigChanged( IConfigEntry e )
        {
            Changes.Add( e );
        }
    }

    [PRIVOLIAPluginInfo( "{11111111-0000-0000-0000-000000000007}", PublicName = "Refuser", Version = "1.0" )]
    public class Refuser : LoggingPlugin, IRefusedService
    {
        /// <summary>
        /// The out message is set before returning false, so the refusal always comes with "Not
        /// today.", and RefuserUser, which requires this service, depends on a plugin that never
        /// agrees to start.
        /// </summary>
        public override bool CanStart( out string message )
        {
            message = "Not today.";
            return false;
        }
    }

    [PRIVOLIAPluginInfo( "{11111111-0000-0000-0000-000000000008}", PublicName = "RefuserUser", Version = "1.0" )]
    public class RefuserUser : LoggingPlugin
    {
        [Service( PluginRequirements.Running )]
        public IRefusedService Refused { get; set; }
    }

    [PRIVOLIAPluginInfo( "{11111111-0000-0000-0000-000000000009}", PublicName = "FaultyStart", Version = "1.0" )]
    public class FaultyStart : LoggingPlugin
    {
        public override void Start()
        {
            // The exception is thrown before any logging, so no "Start FaultyStart" entry is ever
            // written.
            throw new InvalidOperationException( "Start failed." );
        }
    }
}
