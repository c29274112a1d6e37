using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIVOLIA.Kernel.Plugin
{
	/// <summary>
	/// Holds plugin information, a static Info and a dynamic Live and Stub.
	/// </summary>
	public class PRIVOLIAPluginStub
	{
		PRIVOLIAPluginManager				_manager;
		PRIVOLIAPluginInfoExtended			_infoExtended;
		PRIVOLIAPluginStatus					_status;
		PRIVOLIALivePlugin					_livePlugin;
	
		internal bool							_runningStatusChanged;

		internal PRIVOLIAPluginStub( PRIVOLIAPluginManager m, PRIVOLIAPluginInfoExtended info )
		{
			_manager = m;
			_infoExtended = info;
		}

		/// <summary>
		/// Gets the read only informations about the plugin that can be directly read from
		/// attributes on plugin's implementation class.
		/// </summary>
		public ICVKPluginInfoExtended		Info										{ get { return _infoExtended; } }
		internal PRIVOLIAPluginInfoExtended		InfoExtended								{ get { return _infoExtended; } }
		/// <summary>
		/// Gets the run-time errors of this plugin's requirements.
		/// </summary>
		public string[]						OtherPluginError							
		{
			get
			{
				List<string> plugCan = new List<string>();
				foreach(PRIVOLIAPluginInfoExtended.OtherPluginInfo p in _infoExtended.OtherPlugins )
				{
					if( p.Error != null ) plugCan.Add( p.Error );
				}
				return plugCan.ToArray();
			}
		}

		/// <summary>
		/// Gets the plugin information.
		/// </summary>
		public ICVKPluginInfo				PluginInfo									{ get { return _infoExtended.Info; } }

		/// <summary>
		/// Gets or sets the <see cref="PRIVOLIAPluginStatus"/>.
		/// </summary>
		public PRIVOLIAPluginStatus				Status
		{ 
			get 
			{
				return _manager.PluginInfoLayer.GetPluginStatus( _infoExtended.Info );
			}
			set
			{
                // Status is held by the manager's info layer, not by the stub. A running live
                // plugin is stopped before it is marked Disabled.
                PRIVOLIAPluginStatus curStatus = _manager.PluginInfoLayer.GetPluginStatus(_infoExtended.Info);
				if( curStatus != value )
				{
					if( _livePlugin != null && value == PRIVOLIAPluginStatus.Disabled )
					{
						_livePlugin.Stop();
					}
					_manager.PluginInfoLayer.ChangePluginStatus( _infoExtended.Info.PluginID, curStatus, value );
				}
			}
		}

        /// <summary>
        /// Raised when plugin is stoped.
        /// </summary>
		public event EventHandler						Stoped;
        /// <summary>
        /// Raised when plugin is started.
        /// </summary>
		public event EventHandler						Started;

		/// <summary>
		/// Gets the <see cref="ICVKLivePlugin"/> if plugin has been started or its edition has been openend.
		/// </summary>
		public ICVKLivePlugin				Live										{ get { return _livePlugin; } }
		internal PRIVOLIALivePlugin				LiveInternal								{ get { return _livePlugin; } set { _livePlugin = value; } }

		/// <summary>
		/// Gets the <see cref="ICVKLiveEdition"/> if object has been opened.
		/// </summary>
		public ICVKLiveEdition				Edition										{ get { return _livePlugin != null ? _livePlugin.Edition : null; } }
	
		internal PRIVOLIAPluginManager		Manager										{ get { return _manager; } }
	
		/// <summary>
		/// Must not be called on a disabled plugin. Creates the live plugin only once; if
		/// construction throws, it returns false and the next call tries again.
		/// </summary>
		internal bool					EnsureLive()								
		{ 
			Debug.Assert( Status != PRIVOLIAPluginStatus.Disabled );
			if( _livePlugin == null ) 
			{
				try
				{
					_livePlugin = new PRIVOLIALivePlugin( this );
				}
				catch( Exception )
				{
					return false;
				}
			} 
			return true;
		}

		/// <summary>
		/// Helper : Gets the implementation of a Service if it exists or null otherwise.
		/// </summary>
		/// <param name="service">The service that the search implementation for. Can be null : null is returned.</param>
		/// <returns>The service of the loaded plugin, or null if it not exists.</returns>
		public PRIVOLIAPluginStub GetImplementation( ICVKService service ) 
		{ 
			return _manager.GetStubFor( service ); 
		}

		/// <summary>
		/// Does nothing unless _runningStatusChanged was set. Then it raises Started or Stoped from
		/// the current IsRunning value and clears the flag, so one change raises one event.
		/// </summary>
		internal void CheckRunningStatus()
		{
			if( _runningStatusChanged )
			{
				if( _livePlugin.IsRunning && Started != null ) Started( this, new EventArgs() );
				if( !_livePlugin.IsRunning && Stoped != null ) Stoped( this, new EventArgs() );
				_runningStatusChanged = false;
			}
		}


	}
}
