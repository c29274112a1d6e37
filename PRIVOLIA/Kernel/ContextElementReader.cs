/*
 * Wraps one XmlReader over a string fragment, opened just past the PRIVOLIAElements start tag,
 * together with a dictionary reader built from the context's shared dictionary. Read and the
 * Import methods pass that reader and dictionary to each object, which consumes its own element
 * from the current position. ReadComment and ReadNextComment take an attribute from Comment
 * elements, while ReadToNextElement and End use Depth to step between the root's children and spot
 * its end. The static GetElementType parses a separate string and only returns the root's Type
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using PRIVOLIA.Kernel.SharedDictionary;
using System.Windows;

namespace PRIVOLIA.Kernel
{
    /// <summary>
    /// Reads a fragment produced by ContextElementWriter, positioned inside the PRIVOLIAElements root so
    /// elements can be read one after another.
    /// </summary>
    public class ContextElementReader : System.IDisposable
    {
        SharedDictionaryReader _dicReader;
        StringReader _sr;
        XmlReader _xr;

        string _curElement;

        ContextElementReader( PRIVOLIAContext ctx, string xContent )
        {
            _dicReader = new SharedDictionaryReader(ctx._pluginManager.ConfigManager.SharedDictionary, ctx._skippedFragments, ctx._pluginManager.PluginInfoLayer);
            _sr = new StringReader( xContent);
            _xr = XmlReader.Create(_sr, _dicReader.StandardReaderSettings);
            // MoveToContent skips any declaration or whitespace, so ReadStartElement checks the
            // real root; a differently named root makes it throw.
            _xr.MoveToContent();
            _xr.ReadStartElement("PRIVOLIAElements");              
        }

        internal static ContextElementReader Create(PRIVOLIAContext ctx, string xContent)
        {
            return new ContextElementReader(ctx, xContent);
        }

        /// <summary>
        /// A null input is treated as empty; an empty or malformed string makes MoveToContent
        /// throw, which returns null, as does a root without Type.
        /// </summary>
        static public string GetElementType( string xContent )
        {
            if (xContent == null) xContent = String.Empty;
            using (XmlReader rRead = XmlReader.Create(new StringReader(xContent)))
            {
                try
                {
                    rRead.MoveToContent();
                    return rRead.GetAttribute("Type");
                }
                catch (Exception )
                {
                    return null;
                }
            }
        }

        internal bool Read(XmlContextSerializable cObject)
        {
            return cObject.Read(_xr, _dicReader);
        }



        /// <summary>
        /// Expects the reader on a Comment element; GetAttribute gives null if the attribute is
        /// missing, then Read moves one node past it.
        /// </summary>
        internal string ReadComment( string cName )
        {
            string result = _xr.GetAttribute(cName);
            _xr.Read();
            return result;
        }

        /// <summary>
        /// IsStartElement leaves an already current Comment in place; otherwise reading stops with
        /// null once Depth falls to 0, so the search never passes the root's end.
        /// </summary>
        internal string ReadNextComment(string cName)
        {
            while (!_xr.IsStartElement("Comment"))
            {
                _xr.Read();
                if (_xr.Depth == 0)
                {
                    return null;
                }
            }
            string result = _xr.GetAttribute(cName);
            _xr.Read();
            return result;
        }


        /// <summary>
        /// Advances at least one node, then continues until the reader is back on a direct child of
        /// the root, or on the root's end after its last child.
        /// </summary>
        internal void ReadToNextElement()
        {
            // For a child A holding only an empty B, Read goes to B at depth 2, then the loop
            // stops on A's end tag at depth 1.
            _xr.Read();
            while (_xr.Depth > 1) _xr.Read();
        }

        /// <summary>
        /// Depth is 0 on the root's end tag and also after the reader has run past it.
        /// </summary>
        internal Boolean End
        {
            get { return _xr.Depth == 0; }
        }

        #region IDisposable Members

        /// <summary>
        /// Only the XmlReader is closed, and any error from Close is ignored; once closed, later
        /// calls skip it.
        /// </summary>
        public void Dispose()
        {
            if (_xr.ReadState != ReadState.Closed)
            {
                try
                {
                    _xr.Close();
                }
                catch
                {
                }
            }
        }

        #endregion

        public void ImportVKeyLayout(VKeyLayout kl, int indexTarget)
        {
            kl.Import(_xr, _dicReader, indexTarget);
        }

        /// <summary>
        /// A null modes list makes the key do a plain Read instead of a filtered Import.
        /// </summary>
        public void ImportVKey(VKey k, PRIVOLIA.Kernel.Common.IReadOnlyList<String> modes)
        {
            if (modes == null) k.Read(_xr, _dicReader);
            else k.Import(_xr, _dicReader, modes);
        }

        public void ImportVKeyboardZone(VKeyboardZone kz, VKeyboard kb)
        {
            kz.Import(_xr, _dicReader, kb);
        }

        public void ImportVKeyboardLayoutZone(VKeyboardLayoutZone klz)
        {
            // The zone name comes from the layout zone's own Zone.
            klz.Import(_xr, _dicReader,klz.Zone.Name);
        }

    }
}
