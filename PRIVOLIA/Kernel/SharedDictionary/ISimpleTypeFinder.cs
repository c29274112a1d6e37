using System;

namespace PRIVOLIA.Kernel.SharedDictionary
{
    /// <summary>
    /// Resolves the types of the values that a <see cref="SharedDictionaryReader"/> reads.
    /// </summary>
    public interface ISimpleTypeFinder
    {
        /// <summary>
        /// Gets the type of an assembly qualified name, or null (or throws when <paramref name="throwOnError"/> is true).
        /// </summary>
        Type ResolveType( string assemblyQualifiedName, bool throwOnError );
    }
}
