/*
 * Lets the shared dictionary key its objects by identity, so two equal but distinct objects keep
 * separate configuration.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PRIVOLIA.Kernel.SharedDictionary
{
    /// <summary>
    /// Compares objects by reference, whatever their Equals and GetHashCode.
    /// </summary>
    internal class ReferenceComparer : IEqualityComparer<object>
    {
        internal static readonly ReferenceComparer Default = new ReferenceComparer();

        public new bool Equals( object x, object y )
        {
            return ReferenceEquals( x, y );
        }

        public int GetHashCode( object o )
        {
            // RuntimeHelpers.GetHashCode ignores any override, matching the ReferenceEquals test
            // above.
            return RuntimeHelpers.GetHashCode( o );
        }
    }
}
