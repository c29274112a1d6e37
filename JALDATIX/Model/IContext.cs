using JALDATIX.Kernel.Plugin;

namespace JALDATIX.Model
{
    /// <summary>
    /// The context a plugin lives in.
    /// </summary>
    public interface IContext
    {
        IPluginManager PluginManager { get; }
    }
}
