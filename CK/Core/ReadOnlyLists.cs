using System;
using System.Collections;
using System.Collections.Generic;

namespace CK.Core
{
    /// <summary>
    /// The empty read-only list, shared by all its users.
    /// </summary>
    public sealed class ReadOnlyListEmpty<T> : PRIVOLIA.Kernel.Common.IReadOnlyList<T>
    {
        /// <summary>
        /// The single instance; callers compare against it by reference.
        /// </summary>
        public static readonly IReadOnlyList<T> Empty = new ReadOnlyListEmpty<T>();

        ReadOnlyListEmpty()
        {
        }

        public int Count { get { return 0; } }

        public T this[int index] { get { throw new ArgumentOutOfRangeException( "index" ); } }

        public IEnumerator<T> GetEnumerator()
        {
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A read-only list of exactly one item.
    /// </summary>
    public sealed class ReadOnlyListMono<T> : PRIVOLIA.Kernel.Common.IReadOnlyList<T>
    {
        readonly T _item;

        public ReadOnlyListMono( T item )
        {
            _item = item;
        }

        public int Count { get { return 1; } }

        public T this[int index]
        {
            get
            {
                if( index != 0 ) throw new ArgumentOutOfRangeException( "index" );
                return _item;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            yield return _item;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A read-only view over a list: later changes of the list show through it.
    /// </summary>
    public class ReadOnlyListOnIList<T> : PRIVOLIA.Kernel.Common.IReadOnlyList<T>
    {
        readonly IList<T> _inner;

        public ReadOnlyListOnIList( IList<T> inner )
        {
            _inner = inner;
        }

        public int Count { get { return _inner.Count; } }

        public T this[int index] { get { return _inner[index]; } }

        public IEnumerator<T> GetEnumerator()
        {
            return _inner.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _inner.GetEnumerator();
        }
    }

    /// <summary>
    /// A read-only view of a list of TInner items seen as TOuter items.
    /// </summary>
    public class ReadOnlyListAdapter<TOuter, TInner> : IReadOnlyList<TOuter> where TInner : TOuter
    {
        readonly IList<TInner> _inner;

        public ReadOnlyListAdapter( IList<TInner> inner )
        {
            _inner = inner;
        }

        public int Count { get { return _inner.Count; } }

        public TOuter this[int index] { get { return _inner[index]; } }

        public IEnumerator<TOuter> GetEnumerator()
        {
            foreach( TInner i in _inner ) yield return i;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A read-only view of a collection of TInner items seen as TOuter items.
    /// </summary>
    public class ReadOnlyCollectionAdapter<TOuter, TInner> : IReadOnlyCollection<TOuter> where TInner : TOuter
    {
        readonly ICollection<TInner> _inner;

        public ReadOnlyCollectionAdapter( ICollection<TInner> inner )
        {
            _inner = inner;
        }

        public int Count { get { return _inner.Count; } }

        public IEnumerator<TOuter> GetEnumerator()
        {
            foreach( TInner i in _inner ) yield return i;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Helpers on the read-only collections, for files that do not import System.Linq.
    /// </summary>
    public static class Extension
    {
        /// <summary>
        /// Index of the first item equal to the given one, or -1.
        /// </summary>
        public static int IndexOf<T>( this IReadOnlyList<T> list, T item )
        {
            EqualityComparer<T> c = EqualityComparer<T>.Default;
            for( int i = 0; i < list.Count; ++i )
            {
                if( c.Equals( list[i], item ) ) return i;
            }
            return -1;
        }

        public static bool Contains<T>( this IReadOnlyCollection<T> collection, T item )
        {
            EqualityComparer<T> c = EqualityComparer<T>.Default;
            foreach( T i in collection )
            {
                if( c.Equals( i, item ) ) return true;
            }
            return false;
        }

        /// <summary>
        /// Position of the highest set bit: 1 gives 0, 8 gives 3. Zero gives -1.
        /// </summary>
        public static int Log2( uint v )
        {
            int r = -1;
            while( v != 0 )
            {
                v >>= 1;
                ++r;
            }
            return r;
        }
    }
}
