#region Using directives

using System;
using System.Reflection;
using System.IO;
using System.Diagnostics;

using System.Windows.Forms;
using System.Drawing;
using JALDATIX.Plugin;
using JALDATIX.Kernel;
using JALDATIX.Kernel.Config;
using CK.Core;
using JALDATIX.Model;
#endregion

namespace JALDATIX.Kernel.Plugin
{
    #region LivePlugin
    /// <summary>
    /// Represents a live plugin (an instance of a plugin that is live).
    /// </summary>
    internal class PRIVOLIALivePlugin : ICVKLivePluginEditor
    {
        /// <summary>
        /// Folder name appended to the context's application data path to build StoragePath, which
        /// always ends with a directory separator.
        /// </summary>
        const string PLUGIN_STORAGE_NAME = "pluginStorage";

        #region LiveReference (internal class)
        /// <summary>
        /// Pairs one declared service reference with the live plugin currently resolved for its
        /// type; LivePlugin stays null when no service of that type was found.
        /// </summary>
        private class LiveReference
        {
            public PRIVOLIALivePlugin LivePlugin;

            public IServiceReferenceLoaderInfo Info;
        }
        #endregion

        /// <summary>
        /// The reference to the PluginStub that created this instance.
        /// Obtained via Stub property.
        /// </summary>
        readonly PRIVOLIAPluginStub _stub;

        /// <summary>
        /// The effectively instantiated plugin object.
        /// </summary>
        IPlugin _plugin;

        /// <summary>
        /// The last error generated e.g. during start or stop steps.
        /// </summary>
        string _lastError;

        /// <summary>
        /// Initializes a new instance of the <see cref="PRIVOLIALivePlugin"/> class.
        /// </summary>
        /// <param name="stub">The stub.</param>
        internal PRIVOLIALivePlugin( PRIVOLIAPluginStub stub )
        {
            _stub = stub;
            _configAccessor = new PluginConfigAccessor( this );
            // Instantiates the plugin type through its public parameterless constructor; a failure
            // here propagates out of the constructor, since nothing catches it.
            _plugin = (IPlugin)Activator.CreateInstance(Stub.LoaderInfo.Type);
        }

        /// <summary>
        /// Must run after every live plugin of the manager exists, because each reference is
        /// resolved through Manager.GetService at this point.
        /// </summary>
        internal void Initialize()
        {
            // One slot per declared service reference, in the same order as ServiceReferences.
            _otherPlugins = new LiveReference[_stub.LoaderInfo.ServiceReferences.Count];
            int index = 0;
            foreach( IServiceReferenceLoaderInfo sr in _stub.LoaderInfo.ServiceReferences )
            {
                LiveReference r = new LiveReference();
                r.Info = sr;
                r.LivePlugin = Manager.GetService( sr.Reference.Type );
                 
                _otherPlugins[index++] = r;
            }
            
            // Services are wired before context and configuration, so the plugin can already see
            // its services when those properties are set.
            SetOtherPluginsOnPlugin();
            InsertDependences();
        }


        #region Context is IContext
        /// <summary>
        /// Gets the context of the plugin.
        /// </summary>
        IContext ICVKLivePlugin.Context
        {
            get
            {
                return _stub.Context;
            }
        }
        /// <summary>
        /// Gets the context of the plugin.
        /// </summary>
        internal Context Context
        {
            get
            {
                return _stub.Context;
            }
        }
        #endregion
        #region Config is IPluginConfigAccessor
        PluginConfigAccessor _configAccessor;
        
        /// <summary>
        /// Gets the PluginConfigAccessor used to access configuration of the plugin.
        /// </summary>
        public IPluginConfigAccessor Config
        {
            get
            {
                return _configAccessor;
            }
        }
        #endregion

        #region Connect to ServiceDependent
        /// <summary>
        /// A reference whose property is absent on the plugin type is skipped without error.
        /// </summary>
        void SetOtherPluginsOnPlugin()
        {
            Debug.Assert( _plugin != null && _otherPlugins != null );
            foreach(LiveReference r in _otherPlugins)
            {
                Type t = _stub.LoaderInfo.Type;

                PropertyInfo pi = t.GetProperty(r.Info.Info.PropertyName);

                try
                {
                    if( pi != null )
                    {
                        object old = pi.GetValue( _plugin, null );
                        object newOne = r.LivePlugin != null ? r.LivePlugin.Instance : null;
                        // Setting only on change keeps a property setter with side effects from
                        // running again for the same service.
                        if( old != newOne )
                        {
                            pi.SetValue( _plugin, newOne, null );
                        }
                    }
                }
                catch( Exception e )
                {
                    // An exception is reported through the context and the loop continues with the
                    // next reference, so one faulty setter does not block the others.
                    string txt = string.Format( "Error while connecting the service ({0}) on the plugin ({1}) :",
                                                pi.PropertyType,
                                                _stub.LoaderInfo.Type );
                    this.Context.RaiseError( _plugin, e, txt );
                }
            }
        }
        #endregion

        #region Depenence injections
        /// <summary>
        /// Each injection is optional and independent: a missing property name or property is
        /// skipped, and a throwing setter is reported without stopping the later injections.
        /// </summary>
        private void InsertDependences()
        {
            if( _stub.LoaderInfo.Info.RequireContext != null )
            {
                Type type = _stub.LoaderInfo.Type;

                PropertyInfo pi = type.GetProperty( _stub.LoaderInfo.Info.RequireContext );

                try
                {
                    if( pi != null )
                    {
                        pi.SetValue( _plugin, this.Context, null );
                    }
                }
                catch( Exception e )
                {
                    string s = "Error while inserting the IContext in the plugin " + _stub.LoaderInfo.Type;
                    this.Context.RaiseError( _plugin, e, s );
                }
            }

            if( _stub.LoaderInfo.Info.RequireConfiguration != null )
            {
                Type type = _stub.LoaderInfo.Type;

                PropertyInfo pi = type.GetProperty( _stub.LoaderInfo.Info.RequireConfiguration );

                try
                {
                    if( pi != null )
                    {
                        pi.SetValue( _plugin, this.Config, null );
                    }
                }
                catch( Exception e )
                {
                    string s = "Error while inserting the configuration in the plugin " + _stub.LoaderInfo.Type;
                    this.Context.RaiseError( _plugin, e, s );
                }
            }
            ICVKPlugin proxied = _plugin as ICVKPlugin;
            if( proxied != null ) proxied.Proxy = this;
            ICVKPluginEditor editor = _plugin as ICVKPluginEditor;
            if( editor != null && _stub.LoaderInfo.AsEditorInfo != null ) editor.EditedProxy = Manager.FindLivePlugin( _stub.LoaderInfo.AsEditorInfo.EditorOf );
            if( _stub.LoaderInfo.AsEditorInfo != null )
            {
                // An editor receives the configuration of the plugin it edits, but only when that
                // plugin has a live instance.
                if( _stub.LoaderInfo.AsEditorInfo.Info.EditedConfiguration )
                {
                    PRIVOLIALivePlugin lp = Manager.FindLivePlugin( _stub.LoaderInfo.AsEditorInfo.Info.EditorOf );

                    if( lp != null )
                    {
                        Type type = _stub.LoaderInfo.Type;

                        PropertyInfo pi = type.GetProperty( "EditedConfiguration" );

                        try
                        {
                            if( pi != null )
                            {
                                pi.SetValue( _plugin, lp.Config, null );
                            }
                        }
                        catch( Exception e )
                        {
                            string s = "Error while inserting the edited configuration in the plugin " + _stub.LoaderInfo.Type;
                            this.Context.RaiseError( _plugin, e, s );
                        }
                    }
                }
            }
        }
        #endregion

        #region Connect/Disconnect OnConfigurationChanged
        /// <summary>
        /// Only plugins that both ask for change notifications and receive a configuration are
        /// hooked to OnConfigurationChanged.
        /// </summary>
        private void RegisterConfigChanged(bool register)
        {
            if( _stub.LoaderInfo.Info.RegisterOnConfigurationChanged && (_stub.LoaderInfo.Info.RequireConfiguration != null) )
            {
                MethodInfo m = _stub.LoaderInfo.Type.GetMethod( "OnConfigurationChanged" );

                if( register )
                {
                    // The handler is created once and reused, so the same delegate instance is
                    // removed on unregister.
                    if( _configChangedHandler == null )
                    {
                        _configChangedHandler = delegate( object sender, ConfigChangedEventArgs e )
                        {
                            // The entry is forwarded to the instance's public
                            // OnConfigurationChanged, which must take exactly one parameter.
                            m.Invoke( Instance, new object[]{e.Entry} );
                        };
                    }
                    this.Config.ConfigChanged += _configChangedHandler;
                }
                else
                {
                    this.Config.ConfigChanged -= _configChangedHandler;
                }
            }
        }
        #endregion

        #region DisconectFromServices (internal)
        /// <summary>
        /// Clears every service property on this plugin; a property absent on the plugin type is
        /// skipped, each failure is reported and the loop goes on.
        /// </summary>
        internal void DisconectFromServices()
        {
            Debug.Assert( _plugin != null && _otherPlugins != null );
            foreach(LiveReference r in _otherPlugins)
            {
                Type t = _stub.LoaderInfo.Type;
                    
                PropertyInfo pi = t.GetProperty(r.Info.Info.PropertyName);
                if( pi == null ) continue;

                try
                {
                    object old = pi.GetValue( _plugin, null );
                    if( old != null )
                    {
                        pi.SetValue( _plugin, null, null );
                    }
                }
                catch( Exception e )
                {
                    string s = string.Format( "Error while disconnecting the service ({0}) on the plugin ({1}) :", pi.PropertyType, _stub.LoaderInfo.Type );
                    this.Context.RaiseError( _plugin, e, s );
                }
            }
        }
        #endregion

        #region DisconectUsers (internal)
        /// <summary>
        /// Sets to null all references equal to this.
        /// </summary>
        internal void DisconectUsers()
        {
            // Scans every running plugin's references and nulls those that point to this plugin,
            // matched by plugin id rather than by instance.
            foreach( PRIVOLIAPluginStub s in _stub.Manager.Plugins )
            {
                if( s.Live != null )
                {
                    foreach( LiveReference r in s.LiveInternal._otherPlugins )
                    {
                        if( r.LivePlugin != null )
                            if( r.LivePlugin.PluginInfo.PluginId == _stub.LoaderInfo.Info.PluginId )
                            {
                                Type t = s.LoaderInfo.Type;
                                    
                                PropertyInfo pi = t.GetProperty(r.Info.Info.PropertyName);
                                if( pi == null ) continue;

                                try
                                {
                                    object old = pi.GetValue( s.LiveInternal._plugin, null );
                                    if( old != null )
                                    {
                                        pi.SetValue( s.LiveInternal._plugin, null, null );
                                    }
                                }
                                catch( Exception e )
                                {
                                    string spe = string.Format( "Error while disconnecting the service ({0}) on the plugin ({1}) : \n\n", 
                                                                pi.PropertyType, _stub.LoaderInfo.Type );
                                    this.Context.RaiseError( _plugin, e, spe );
                                }

                            }

                    }
                }

            }
        }
        #endregion

        #region LastError, IsRunning, Manager (properties)

        /// <summary>
        /// Gets or sets the last error.
        /// </summary>
        public string LastError
        {
            get { return _lastError; }
            set { _lastError = value; }
        }

        bool _running;

        /// <summary>
        /// Gets whether this plugin is running: it has been started.
        /// </summary>
        public bool IsRunning
        {
            get { return _running; }
        }

        internal PRIVOLIAPluginManager Manager
        {
            get { return Stub.Manager; }
        }
        #endregion

        /// <summary>
        /// Gets whether Start() would succeed. See Remarks.
        /// </summary>
        /// <remarks>
        /// After a stop is issued, this live plugin can be resused using 
        /// a simple Start call but not a CanStart call.
        /// </remarks>
        public bool CanStart()
        {
            PRIVOLIALivePlugin culprit;
            return DoCanStart( out culprit, true );
        }
        /// <summary>
        /// Actual implementation that returns the culprit.
        /// </summary>
        /// <param name="culprit">Plugin that refuse to start.</param>
        /// <param name="recurse">True to recurse in referenced running plugins.</param>
        /// <returns>True if Start would succeed.</returns>
        internal bool DoCanStart( out PRIVOLIALivePlugin culprit, bool recurse )
        {
            culprit = null;
            // A running plugin can always start; culprit stays null in that case.
            if( _running ) return true;

            culprit = this;
            // After an explicit Stop only a direct Start revives the plugin; this check makes
            // CanStart refuse until then.
            if( _hasBeenStopped ) 
            {
                _lastError = "Plugin is stopped.";
                return false;
            }

            // Passing false marks a query and not a start or stop; StartStopLeave in the finally
            // block keeps enter and leave balanced, even on exceptions.
            Manager.StartStopEnter( false );
            try
            {
                if( recurse )
                {
                    PRIVOLIALivePlugin other;
                    // Checks only one level of required plugins: the recursive call passes false,
                    // so their own requirements are not visited.
                    foreach( IPluginLoaderInfo a in _stub.LoaderInfo.RunningRequired )
                    {
                        Debug.Assert( a != _stub.LoaderInfo, "RunningRequired must not contain the plugin itself." );
                        other = Manager.FindLivePlugin( a );
                        if( !other.DoCanStart( out culprit, false ) ) return false;
                    }
                }
                if( !_plugin.CanStart( out _lastError ) )
                {
                    // Guarantees a non-empty message whenever the plugin refuses, even if its
                    // CanStart left the error null or empty.
                    if( _lastError == null || _lastError.Length == 0 ) 
                    {
                        _lastError = "Plugin refused to start.";
                    }
                    culprit = this;
                    return false;
                }
                return true;
            }
            catch( Exception e )
            {
                Context.RaiseError( _plugin, e );
                _lastError = e.Message;
                culprit = this;
                return false;
            }
            finally
            {
                Manager.StartStopLeave();
            }
        }
        /// <summary>
        /// Attempts to start this plugin by calling <see cref="IPlugin.Start"/>.
        /// </summary>
        /// <returns>False if something went wrong (the error message is available in LastError property).</returns>
        public bool Start()
        {
            Manager.StartStopEnter( true );
            try
            {
                // Clears the explicit-stop flag before DoCanStart, which would otherwise refuse
                // with "Plugin is stopped.".
                _hasBeenStopped = false;
                return DoStart();
            }
            finally
            {
                Manager.StartStopLeave();
            }
        }
        /// <summary>
        /// Internally used non propagating start.
        /// </summary>
        internal bool DoStart()
        {
            return DoStart( false );
        }
        /// <summary>
        /// Internally used non propagating start.
        /// </summary>
        private bool DoStart( bool internalCall )
        {
            Debug.Assert( Manager.StartStopHandling, "StartStopEnter must have been called at least once." );
            if( _running ) return true;

            PRIVOLIALivePlugin culprit;
            if( !DoCanStart( out culprit, true ) )
            {
                // When a dependency is the culprit, its name and error are copied here so
                // LastError on this plugin explains the refusal.
                if( culprit != this ) _lastError = string.Format( "Plugin {0} failed to start: {1}", culprit.PluginInfo.PublicName, culprit.LastError );
                Debug.Assert( _lastError != null, "If this refused to start, an error message must have been set." );
            }
            else
            {
                try
                {
                    // Internal calls come from a dependant that is already starting its
                    // references, so the references are started only by the outermost call.
                    if( internalCall || StartReferencedPlugins() )
                    {
                        // Hooks configuration changes before Start, so a change raised during
                        // Start already reaches the plugin.
                        RegisterConfigChanged( true );
                        _plugin.Start();
                        _stub._runningStatusChanged = true;
                        _running = true;
                        _lastError = null;
                    }
                }
                catch( Exception e )
                {
                    // Not running: the configuration handler hooked before Start goes again.
                    RegisterConfigChanged( false );
                    _lastError = e.Message;
                    Context.RaiseError( _plugin, e );
                }
            }
            return _running;
        }
        /// <summary>
        /// Starts the RunningRequired plugins and the existing RunningOptional ones.
        /// </summary>
        /// <returns>False if a required plugin has refused to start.</returns>
        private bool StartReferencedPlugins()
        {
            PRIVOLIALivePlugin r;
            // A required plugin that fails aborts the start and leaves this plugin stopped;
            // plugins already started here remain running.
            foreach( IPluginLoaderInfo a in _stub.LoaderInfo.RunningRequired )
            {
                r = Manager.FindLivePlugin( a );
                Debug.Assert( r != null, "Since it is required to run, then it exists." );
                if( !r.DoStart( true ) )
                {
                    _lastError = string.Format( "Plugin {0} failed to start.", r.PluginInfo.PublicName );
                    return false;
                }
            }
            // Optional plugins are started when they exist, and their failures are ignored.
            foreach( IPluginLoaderInfo a in _stub.LoaderInfo.RunningOptional )
            {
                r = Manager.FindLivePlugin( a );
                if( r != null ) r.DoStart( true );
            }
            return true;
        }
        /// <summary>
        /// Attempts to stop this plugin by calling <see cref="IPlugin.Stop"/>.
        /// </summary>
        /// <remarks>
        /// If something goes wrong, the error message is available in the LastError property.
        /// However, whether the call <see cref="IPlugin.Stop"/> succeed or not, the IsRunning property should be false
        /// just after the call since whenever something failed during a stop, the plugin should consider itself has stopped.
        /// </remarks>
        public void Stop()
        {
            Manager.StartStopEnter( true );
            try
            {
                // Set before DoStop so that a later CanStart refuses until Start is called again.
                _hasBeenStopped = true;
                DoStop();
            }
            finally
            {
                Manager.StartStopLeave();
            }
        }
        /// <summary>
        /// Internally used non propagating stop.
        /// </summary>
        internal void DoStop()
        {
            DoStop( false );
        }
        /// <summary>
        /// Internally used non propagating stop.
        /// </summary>
        private void DoStop( bool internalCall )
        {
            Debug.Assert( Manager.StartStopHandling, "StartStopEnter must have been called at least once." );
            if( !_running ) return;
            Debug.Assert( _plugin != null, "Since it is running, it exists." );
            try
            {
                // Cleared first, so IsRunning is false even if Stop throws.
                _running = false;
                RegisterConfigChanged( false );
                // Set before Stop: the stop is reported, and the dependants below stop, even if Stop throws.
                _stub._runningStatusChanged = true;
                try
                {
                    _plugin.Stop();
                    // Here we do not let the _lastError be the error that will be raised by the _plugin.Stop() here.
                    _lastError = null;
                }
                finally
                {
                    // If not called by a depandant plugin and if this one is no more runnable, then stops
                    // all others where we are RunningRequired.
                    if( !internalCall && !Manager.PluginLoader.AllRunnables.Contains( _stub.LoaderInfo ) )
                    {
                        PRIVOLIALivePlugin r;
                        foreach( IPluginLoaderInfo a in _stub.LoaderInfo.StoppedRequired )
                        {
                            r = Manager.FindLivePlugin( a );
                            if( r != null ) r.DoStop( true );
                        }
                    }
                }
            }
            catch( Exception e )
            {
                _lastError = e.Message;
                Context.RaiseError( _plugin, e );
            }
        }

        /// <summary>
        /// Gets the IPluginInfo of this PluginStub.
        /// </summary>
        public IPluginInfo PluginInfo
        {
            get { return _stub.LoaderInfo.Info; }
        }

        public ICVKLiveEdition Edition
        {
            get
            {
                return _stub.LoaderInfo.AsEditorInfo != null ? this : null;
            }
        }
        /// <summary>
        /// Gets the stub.
        /// </summary>
        public PRIVOLIAPluginStub Stub
        {
            get
            {
                return _stub;
            }
        }

        /// <summary>
        /// Gets the plugin.
        /// </summary>
        public IPlugin Plugin
        {
            get
            {
                return _plugin;
            }
        }

        /// <summary>
        /// Set by Stop and cleared by Start; while it is set, DoCanStart refuses.
        /// </summary>
        bool _hasBeenStopped; // e.g. should be able to return false on CanStart method.
        LiveReference[] _otherPlugins;
        System.EventHandler<ConfigChangedEventArgs> _configChangedHandler;

        #region Editor is IPluginEditor
        /// <summary>
        /// This method should only be called when we just asserted that <paramref name="type"/> (not null) is of one of the given types.
        /// </summary>
        /// <param name="type">A not null type.</param>
        /// <param name="o">Instance to edit.</param>
        /// <returns>A Panel.</returns>
        public Panel CreatePanel( string[] type, object o )
        {
            Debug.Assert( _stub.LoaderInfo.AsEditorInfo != null, "This method should only be accessible when we are sure that is an Editor" );

            IPluginEditor editorPlugin = (IPluginEditor)_plugin;
            Panel pn;
            try
            {
                pn = editorPlugin.CreatePanel( type, o );
            }
            catch( Exception e )
            {
                string s = R.EditorException;
                this.Context.RaiseError( editorPlugin, e, s );

                // On failure the editor still gets a panel: a red label showing the message and
                // the exception text.
                pn = new Panel();
                Label l = new Label();
                l.BackColor = Color.Red;
                l.Text = s + "\n" + e.ToString();
                l.AutoSize = true;
                pn.AutoSize = true;

                pn.Controls.Add( l );
            }
            return pn;
        }

        /// <summary>
        /// Gets the IPluginConfigAccessor of the edited plugin.
        /// </summary>
        public IPluginConfigAccessor EditedPluginConfig
        {
            get
            {
                // Throws when the edited plugin has no live instance, because FindLivePlugin then
                // yields null.
                return _stub.Manager.FindLivePlugin( _stub.LoaderInfo.AsEditorInfo.EditorOf ).Config;
            }
        }
        #endregion

        #region ICVKLiveEditedPluginProxy members
        /// <summary>
        /// Gets the instance of the (effectively created) plugin that we proxy.
        /// </summary>
        public IPlugin Instance
        {
            get { return _plugin; }
        }
        /// <summary>
        /// Gets the path of this plugin local data storage.  
        /// </summary>
        public string StoragePath
        {
            get
            {
                return Context.ApplicationDataPath + PLUGIN_STORAGE_NAME + Path.DirectorySeparatorChar;
            }
        }
        #endregion

    }
    #endregion
}
