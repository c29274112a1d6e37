using JALDATIX.Kernel.Plugin;

namespace PRIVOLIA.TestMissing
{
    /// <summary>
    /// A service whose assembly is not there at run time: nothing copies it beside the host or the plugins.
    /// </summary>
    public interface IAbsent : ICKService
    {
    }
}
