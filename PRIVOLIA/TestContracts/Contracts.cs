using JALDATIX.Kernel.Plugin;

namespace PRIVOLIA.TestContracts
{
    /// <summary>
    /// A service defined beside the host, outside the assembly of the plugins that use it.
    /// </summary>
    public interface IClock : ICKService
    {
    }
}
