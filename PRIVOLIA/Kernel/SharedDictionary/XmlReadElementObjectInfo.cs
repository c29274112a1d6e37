namespace PRIVOLIA.Kernel.SharedDictionary
{
    /// <summary>
    /// Describes one value element being read: its key and its type name.
    /// </summary>
    public class XmlReadElementObjectInfo
    {
        string _key;
        string _assemblyQualifiedName;

        /// <summary>
        /// Initializes a new <see cref="XmlReadElementObjectInfo"/>.
        /// </summary>
        public XmlReadElementObjectInfo( string key, string assemblyQualifiedName )
        {
            _key = key;
            _assemblyQualifiedName = assemblyQualifiedName;
        }

        /// <summary>
        /// Gets the key of the value.
        /// </summary>
        public string Key
        {
            get { return _key; }
        }

        /// <summary>
        /// Gets the assembly qualified name of the type of the value.
        /// </summary>
        public string AssemblyQualifiedName
        {
            get { return _assemblyQualifiedName; }
        }
    }
}
