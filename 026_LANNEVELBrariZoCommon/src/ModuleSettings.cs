/*
 * Base for a module's settings, holding one global ModuleSetting plus per-server settings that
 * subclasses supply through the indexer and DefinesServer. Load and Save both handle the global
 * settings first, then each cached virtual server the subclass defines. They skip the server loop
 * when the cache is null.
 */
using System;
using System.Xml.Serialization;

namespace LANNEVEL.BrariZo.Common
{
	public abstract class ModuleSettings: MarshalByRefObject
	{
		[XmlIgnore]
		public abstract ModuleSetting GlobalSettings
		{
			get;
			set;
		}

		[XmlIgnore]
		public abstract ModuleSetting this[VirtualServer server]
		{
			get;
			set;
		}

		public ModuleSettings()
		{
		}

		public virtual void Load()
		{
			if(GlobalSettings != null)
			{
				GlobalSettings.Load();
			}
			if(CoreService.Current.VirtualServerCache != null)
			{
				foreach(VirtualServer server in CoreService.Current.VirtualServerCache)
				{
					if(DefinesServer(server))
					{
						this[server].Load();
					}
				}
			}
		}

		public virtual void Save()
		{
			if(GlobalSettings != null)
			{
				GlobalSettings.Save();
			}
			if(CoreService.Current.VirtualServerCache != null)
			{
				foreach(VirtualServer server in CoreService.Current.VirtualServerCache)
				{
					if(DefinesServer(server))
					{
						this[server].Save();
					}
				}
			}
		}

		public abstract bool DefinesServer(VirtualServer server);

		/// <summary>
		/// Returning null gives the remoted object an unlimited lease, so it is not collected while
		/// clients still use it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public virtual string[] HostAdminSiteMapRoots
		{
			get
			{
				return null;
			}
		}

		public virtual string[] ServerAdminSiteMapRoots
		{
			get
			{
				return null;
			}
		}
	}
}
