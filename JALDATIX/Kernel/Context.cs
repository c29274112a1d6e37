using System;
using System.IO;
using JALDATIX.Kernel.Plugin;
using JALDATIX.Model;

namespace JALDATIX.Kernel
{
    /// <summary>
    /// Carries the source, the exception and the message of an error raised on the context.
    /// </summary>
    public class ContextErrorEventArgs : EventArgs
    {
        readonly object _source;
        readonly Exception _exception;
        readonly string _message;

        public ContextErrorEventArgs( object source, Exception exception, string message )
        {
            _source = source;
            _exception = exception;
            _message = message;
        }

        /// <summary>
        /// The object that failed, usually a plugin.
        /// </summary>
        public object Source { get { return _source; } }

        public Exception Exception { get { return _exception; } }

        public string Message { get { return _message; } }
    }

    /// <summary>
    /// The context: it holds the plugin manager and reports the errors of the plugins.
    /// </summary>
    public class Context : IContext
    {
        internal PRIVOLIAPluginManager _pluginManager;

        /// <summary>
        /// Raised by <see cref="RaiseError(object,Exception,string)"/>.
        /// </summary>
        public event EventHandler<ContextErrorEventArgs> Error;

        /// <summary>
        /// Raised each time the set of runnable plugins has been recomputed.
        /// </summary>
        public event EventHandler RunnablePluginsChanged;

        public Context()
        {
            _pluginManager = new PRIVOLIAPluginManager( this );
        }

        public IPluginManager PluginManager
        {
            get { return _pluginManager; }
        }

        /// <summary>
        /// The folder of the application's data, ending with a directory separator.
        /// </summary>
        public string ApplicationDataPath
        {
            get { return Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), "PRIVOLIA" ) + Path.DirectorySeparatorChar; }
        }

        public void RaiseError( object source, Exception e )
        {
            RaiseError( source, e, e.Message );
        }

        public void RaiseError( object source, Exception e, string message )
        {
            EventHandler<ContextErrorEventArgs> h = Error;
            if( h != null ) h( this, new ContextErrorEventArgs( source, e, message ) );
        }

        internal void OnRunnablePluginsChanged()
        {
            EventHandler h = RunnablePluginsChanged;
            if( h != null ) h( this, EventArgs.Empty );
        }
    }
}
