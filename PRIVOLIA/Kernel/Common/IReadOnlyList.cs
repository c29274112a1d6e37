namespace PRIVOLIA.Kernel.Common
{
    /// <summary>
    /// The model's read-only list: the framework's one under this namespace's name. CK.Core's
    /// ReadOnlyListOnIList implements it.
    /// </summary>
    public interface IReadOnlyList<T> : System.Collections.Generic.IReadOnlyList<T>
    {
    }
}
