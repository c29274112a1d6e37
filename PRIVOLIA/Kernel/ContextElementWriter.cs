/*
 * Serializes objects into a string fragment. The constructor opens the PRIVOLIAElements root with
 * its Type attribute. Write and WriteComment then add children through one XmlWriter and the
 * shared dictionary writer. Flush closes the root and returns the text, so it comes after all
 * writes.
 */
using System;
using System.Xml;
using System.IO;
using PRIVOLIA.Kernel.SharedDictionary;
using System.Windows;

namespace PRIVOLIA.Kernel
{
    /// <summary>
    /// Builds a fragment rooted at PRIVOLIAElements with a Type attribute that GetElementType reads
    /// back; references go through the shared dictionary writer.
    /// </summary>
    public class ContextElementWriter : System.IDisposable
    {
        SharedDictionaryWriter _dicWriter;
        StringWriter _sw;
        XmlWriter _xw;

        ContextElementWriter( PRIVOLIAContext ctx, string type )
        {
            _dicWriter = new SharedDictionaryWriter( ctx._pluginManager.ConfigManager.SharedDictionary, ctx._skippedFragments);
            _sw = new StringWriter();
            XmlWriterSettings settings = _dicWriter.StandardWriterSettings;
            // Without the declaration, the text starts with the root element that GetElementType
            // and the reader look for.
            settings.OmitXmlDeclaration = true;

            _xw = XmlWriter.Create(_sw, settings);
            _xw.WriteStartElement("PRIVOLIAElements");
            _xw.WriteAttributeString("Type", type);
        }

        internal static ContextElementWriter Create(PRIVOLIAContext ctx, string type)
        {
            return new ContextElementWriter(ctx, type);
        }

        internal void Write( XmlContextSerializable cObject )
        {
            // A null object adds nothing to the fragment.
            if (cObject != null) cObject.Write(_xw, _dicWriter);
        }

        /// <summary>
        /// Writes an empty Comment element with a single attribute, which ReadComment or
        /// ReadNextComment read back by the same name.
        /// </summary>
        internal void WriteComment(string cName, string cValue )
        {
            _xw.WriteStartElement("Comment");
            _xw.WriteAttributeString(cName, cValue );
            _xw.WriteEndElement();
        }

        internal string WriteFlush( XmlContextSerializable cObject )
        {
            Write(cObject);
            return Flush();
        }

        /// <summary>
        /// Ends the root and flushes buffered output before returning the text, so the returned
        /// string is complete.
        /// </summary>
        internal string Flush()
        {
            _xw.WriteEndElement();
            _xw.Flush();
            return _sw.ToString();
        }

        #region IDisposable Members

        /// <summary>
        /// Closes only the XmlWriter and ignores errors from Close; a string already returned by
        /// Flush stays usable.
        /// </summary>
        public void Dispose()
        {
            if (_xw.WriteState != WriteState.Closed)
            {
                try
                {
                    _xw.Close();
                }
                catch
                {
                }
            }
        }

        #endregion
    }
}
