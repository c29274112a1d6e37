using System;

using delSer = CK.SharedDic.SharedDictionaryReader;
using IRead = CK.Storage.IStructuredReader;
using CK.Core;

namespace JALDATIX.Kernel
{
    /// <summary>
    /// Subtilities of the deserialization reading.
    /// </summary>
    internal class ContextReader : IDisposable
    {
        delSer _dr;
        IRead _sr;
        Version _version;

        /// <summary>
        /// Gets the reading service for dictionnaries.
        /// </summary>
        public delSer DictionaryReader
        {
            get { return _dr; }
        }
        /// <summary>
        /// Gets the structured serializer.
        /// </summary>
        public IRead StructuredReader
        {
            get { return _sr; }
        }
        /// <summary>
        /// Gets the format version of the current structure.
        /// </summary>
        public Version FormatVersion
        {
            get { return _version; }
            internal set { _version = value; }
        }

        /// <summary>
        /// Gets whether it is the very first version.
        /// </summary>
        public bool IsVeryFirstVersion
        {
            get
            {
                // Compares only the major part, so for example 1.0 and 1.5 both count as the very
                // first version.
                return FormatVersion.Major == 1;
            }
        }
        
        /// <summary>
        /// Gets whether it is the really previous version.
        /// </summary>
        public bool IsPreviousVersion
        {
            get
            {
                // True for any version lower than the writer's current format, not only for the
                // version just before it.
                return FormatVersion < ContextWriter.FormatVersion;
            }
        }

        internal ContextReader( delSer d, IRead s )
        {
            _dr = d;
            _sr = s;
        }

        public void Dispose()
        {
            // Only the structured reader is disposed; the dictionary reader is left to its owner.
            _sr.Dispose();
        }

    }
}
