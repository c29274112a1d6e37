/*
 * Declares plugins and editors whose attributes and service references give the plugin runtime
 * particular dependency shapes. These are two implementations of IClock, a service declared in
 * TestContracts and used across assemblies, a required chain from A to D, an optional chain of
 * TryStart references, a plugin whose constructor throws, one whose Stop throws, and one that
 * references IAbsent from TestMissing. Each plugin class except the editors derives from
 * LoggedPlugin, so every Start appends its class name to one shared static list, and the start
 * order can be read back from that list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JALDATIX;
using JALDATIX.Kernel.Plugin;
using PRIVOLIA.TestContracts;
using PRIVOLIA.TestMissing;

namespace PRIVOLIA.MoreTestPlugins
{
    /// <summary>
    /// IChainB, IChainC and IChainD are the links of the required chain: each link's Next property
    /// is typed by the interface of the link after it.
    /// </summary>
    public interface IChainB : ICKService
    {
    }

    public interface IChainC : ICKService
    {
    }

    public interface IChainD : ICKService
    {
    }

    /// <summary>
    /// In this file only Throwing implements IThrowing, and Throwing cannot be constructed, so
    /// ThrowingUser's required reference has no buildable provider.
    /// </summary>
    public interface IThrowing : ICKService
    {
    }

    /// <summary>
    /// Unresolved implements this, but its own reference names IAbsent, so UnresolvedUser sits two
    /// steps away from the absent type.
    /// </summary>
    public interface IUnresolved : ICKService
    {
    }

    /// <summary>
    /// IOptionalB and IOptionalC play for the optional chain the part that IChainB and IChainC play
    /// for the required one.
    /// </summary>
    public interface IOptionalB : ICKService
    {
    }

    public interface IOptionalC : ICKService
    {
    }

    /// <summary>
    /// Writes each start in a log that the tests read.
    /// </summary>
    public abstract class LoggedPlugin : PRIVOLIAPluginBase
    {
        /// <summary>
        /// The list is static, so one list is shared by every subclass and every test in the
        /// process, and nothing here clears it. Entries are class names, not plugin ids.
        /// </summary>
        public static readonly List<string> Log = new List<string>();

        public override void Start()
        {
            // GetType gives the runtime subclass, so starting ClockA appends "ClockA", and the
            // list order is the start order.
            Log.Add( GetType().Name );
        }

        /// <summary>
        /// Stops are not logged, so the list holds starts only, and FaultyStop replaces this empty
        /// body with one that throws.
        /// </summary>
        public override void Stop()
        {
        }
    }

    /// <summary>
    /// ClockA and ClockB both implement IClock, which gives that service two candidate
    /// implementations.
    /// </summary>
    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000001}", PublicName = "ClockA", Version = "1.0" )]
    public class ClockA : LoggedPlugin, IClock
    {
    }

    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000002}", PublicName = "ClockB", Version = "1.0" )]
    public class ClockB : LoggedPlugin, IClock
    {
    }

    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000003}", PublicName = "Alarm", Version = "1.0" )]
    public class Alarm : LoggedPlugin
    {
        /// <summary>
        /// IClock is declared in TestContracts, so this required reference crosses into another
        /// assembly.
        /// </summary>
        [Service( PluginRequirements.Running )]
        public IClock Clock { get; set; }
    }

    /// <summary>
    /// EditorOf is Alarm's id, and this editor needs a running IClock of its own, independent of
    /// Alarm's reference.
    /// </summary>
    [PRIVOLIAPluginEditorInfo( "{22222222-0000-0000-0000-000000000004}", PublicName = "AlarmEditor", Version = "1.0",
        EditorOf = "{22222222-0000-0000-0000-000000000003}", AvailableTypes = ConfigTypeDescriptor.Context )]
    public class AlarmEditor : PRIVOLIAPluginEditorBase
    {
        [Service( PluginRequirements.Running )]
        public IClock Clock { get; set; }

        public override Panel CreatePanel( ConfigTypeDescriptor type, object o )
        {
            // The panel ignores both arguments, so a null object does not make it throw, unlike
            // GreetingEditor.
            return new Panel();
        }
    }

    // D comes first and A last, so that B's list is computed before A's.
    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000005}", PublicName = "D", Version = "1.0" )]
    public class D : LoggedPlugin, IChainD
    {
    }

    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000006}", PublicName = "C", Version = "1.0" )]
    public class C : LoggedPlugin, IChainC
    {
        [Service( PluginRequirements.Running )]
        public IChainD Next { get; set; }
    }

    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000007}", PublicName = "B", Version = "1.0" )]
    public class B : LoggedPlugin, IChainB
    {
        [Service( PluginRequirements.Running )]
        public IChainC Next { get; set; }
    }

    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000008}", PublicName = "A", Version = "1.0" )]
    public class A : LoggedPlugin
    {
        /// <summary>
        /// A needs B, B needs C and C needs D, all as Running, so A can only run if the whole chain
        /// below it can.
        /// </summary>
        [Service( PluginRequirements.Running )]
        public IChainB Next { get; set; }
    }

    // OptionalC comes before OptionalB, and OptionalB before OptionalA, as for the chain above.
    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000014}", PublicName = "OptionalC", Version = "1.0" )]
    public class OptionalC : LoggedPlugin, IOptionalC
    {
        /// <summary>
        /// The optional chain ends on IChainD, which D implements, so it leans on the required
        /// chain's last link.
        /// </summary>
        [Service( PluginRequirements.TryStart )]
        public IChainD Next { get; set; }
    }

    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000015}", PublicName = "OptionalB", Version = "1.0" )]
    public class OptionalB : LoggedPlugin, IOptionalB
    {
        [Service( PluginRequirements.TryStart )]
        public IOptionalC Next { get; set; }
    }

    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000016}", PublicName = "OptionalA", Version = "1.0" )]
    public class OptionalA : LoggedPlugin
    {
        /// <summary>
        /// Each link here uses TryStart instead of Running, so a provider that cannot start need
        /// not block the plugin above it.
        /// </summary>
        [Service( PluginRequirements.TryStart )]
        public IOptionalB Next { get; set; }
    }

    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000017}", PublicName = "FaultyStop", Version = "1.0" )]
    public class FaultyStop : LoggedPlugin
    {
        public override void Stop()
        {
            // Start is inherited and logs normally, so this plugin starts and fails only when it
            // is stopped.
            throw new InvalidOperationException( "Stop failed." );
        }
    }

    // D needs no clock; its editor needs one.
    [PRIVOLIAPluginEditorInfo( "{22222222-0000-0000-0000-000000000013}", PublicName = "DEditor", Version = "1.0",
        EditorOf = "{22222222-0000-0000-0000-000000000005}", AvailableTypes = ConfigTypeDescriptor.Context )]
    public class DEditor : AlarmEditor
    {
    }

    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000009}", PublicName = "Throwing", Version = "1.0" )]
    public class Throwing : LoggedPlugin, IThrowing
    {
        public Throwing()
        {
            // No instance is ever built, so Start never runs and the log never gets a "Throwing"
            // entry.
            throw new InvalidOperationException( "Not built." );
        }
    }

    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000010}", PublicName = "ThrowingUser", Version = "1.0" )]
    public class ThrowingUser : LoggedPlugin
    {
        [Service( PluginRequirements.Running )]
        public IThrowing Throwing { get; set; }
    }

    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000011}", PublicName = "Unresolved", Version = "1.0" )]
    public class Unresolved : LoggedPlugin, IUnresolved
    {
        // No field of that type: the type itself loads.
        [Service( PluginRequirements.Running )]
        public IAbsent Absent
        {
            // Reads always give null, and the setter drops whatever value it is given.
            get { return null; }
            set { }
        }
    }

    [PRIVOLIAPluginInfo( "{22222222-0000-0000-0000-000000000012}", PublicName = "UnresolvedUser", Version = "1.0" )]
    public class UnresolvedUser : LoggedPlugin
    {
        /// <summary>
        /// UnresolvedUser's provider loads, but that provider's own requirement names a type whose
        /// assembly is absent.
        /// </summary>
        [Service( PluginRequirements.Running )]
        public IUnresolved Unresolved { get; set; }
    }
}
