using System;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;
using System.ComponentModel;
using LANNEVEL.Common.Net;
using System.Xml.Serialization;
using LANNEVEL.Common.Scripting;
using System.Collections;
using System.IO;
using LANNEVEL.Common;

namespace LANNEVEL.BrariZo.Filtering
{
	/// <summary>
	/// Contains the configuration for the filtering module.
	/// </summary>
	public class FilteringSettings : ModuleSettings
	{
		/// <summary>
		/// Create a new FilteringSettings instance.
		/// </summary>
		public FilteringSettings()
		{
			_oGlobalSettings = new GlobalFilteringSetting();
			_oServerSettings = new ServerFilteringSettings();
			_oServerSettingsByServer = new Hashtable();
		}
		
		/// <summary>
		/// Create a new FilteringSettings instance.
		/// </summary>
		/// <param name="useDefaults">True to specify a set of useful default filters.</param>
		public FilteringSettings(bool useDefaults) : this()
		{
			// Each sample plugin is installed on its own; a missing or broken script is logged and
			// skipped, so the remaining defaults still install.
			if(useDefaults)
			{
				string strPluginFolder = Path.Combine(Modules.InstallPath, "Plugin Samples");

				string[] strActions = { "Mime Tag Action.vbs", "Auto Header Action.js",
										  "Create Missing Newsgroups Action.js",
										  "Authenticated User Action.vbs",
										  "Rename Newsgroup Action.vbs" };
				string[] strRules = { "Regular Expression Filter.vbs", "Date Filter.vbs" };

				ScriptReference refCore = new ScriptReference();
				refCore.Name = "LANNEVEL.BrariZo.Common";
				refCore.FileName = typeof(CoreService).Assembly.Location;

				ScriptReference refFilters = new ScriptReference();
				refFilters.Name = "LANNEVEL.BrariZo.Filtering";
				refFilters.FileName = typeof(FilteringModule).Assembly.Location;

				ScriptReference refCommon = new ScriptReference();
				refCommon.Name = "LANNEVEL.Common";
				refCommon.FileName = typeof(DateTimeTZ).Assembly.Location;

				foreach(string strFile in strActions)
				{
					try
					{
						ScriptConfiguration oAction = new ScriptConfiguration();
						oAction.FileName = Path.Combine(strPluginFolder, strFile);
						if(Path.GetExtension(strFile) == ".vbs")
						{
							oAction.Language = Language.VBScript;
						}
						else
						{
							oAction.Language = Language.JavaScript;
						}

						oAction.References.Add(refCommon);
						oAction.References.Add(refCore);
						oAction.References.Add(refFilters);

						// The first exported type deriving from Action becomes the class name; a
						// script exporting none throws here and lands in the catch below.
						oAction.ClassName = oAction.GetExportedTypes(typeof(Action))[0].Name;

						_oGlobalSettings.ActionPlugins.Add(oAction);
					}
					catch(Exception ex)
					{
						CoreService.Current.LogError(
							"Error installing default plugin " + strFile + ": " + ex.Message,
							System.Diagnostics.EventLogEntryType.Error,
							FailureTypes.Filtering,
							FailureCategories.General
							);
					}
				}

				foreach(string strFile in strRules)
				{
					try
					{
						ScriptConfiguration oRule = new ScriptConfiguration();
						oRule.FileName = Path.Combine(strPluginFolder, strFile);
						if(Path.GetExtension(strFile) == ".vbs")
						{
							oRule.Language = Language.VBScript;
						}
						else
						{
							oRule.Language = Language.JavaScript;
						}

						oRule.References.Add(refCommon);
						oRule.References.Add(refCore);
						oRule.References.Add(refFilters);

						// Rule scripts use the first exported type deriving from Rule, the same
						// way as actions.
						oRule.ClassName = oRule.GetExportedTypes(typeof(Rule))[0].Name;

						_oGlobalSettings.RulePlugins.Add(oRule);
					}
					catch(Exception ex)
					{
						CoreService.Current.LogError(
							"Error installing default plugin " + strFile + ": " + ex.Message,
							System.Diagnostics.EventLogEntryType.Error,
							FailureTypes.Filtering,
							FailureCategories.General
							);
					}
				}

				Filter f1 = new Filter();
				f1.Name = "No attachments in text groups";
				f1.Message = "Please post your message to a newsgroup dedicated to attachments, or remove the attachment if it is not necessary";
				f1.Rules.Add(new AttachmentRule());
				NewsgroupRule r1 = new NewsgroupRule();
				// Matches every group except binaries and attachments groups, including their
				// subgroups.
				r1.Newsgroups = "*,!*.binaries,!*.binaries.*,!*.attachments,!*.attachments.*";
				f1.Rules.Add(r1);
				// Installed but switched off, along with the HTML filter; only the announcement
				// and identical-message filters start enabled.
				f1.Enabled = false;

				Filter f5 = new Filter();
				f5.Name = "No unauthenticated announcements";
				f5.Message = "Only authenticated users may post announcements. You may still reply to the existing announcements";
				f5.Rules.Add(new NewThreadRule());
				NewsgroupRule r5 = new NewsgroupRule();
				r5.Newsgroups = "*.announce,*.announcement,*.announcements";
				f5.Rules.Add(r5);
				f5.Rules.Add(new UsernameRule());

				Filter f2 = new Filter();
				f2.Name = "No HTML messages";
				f2.Message = "HTML formatted messages are not allowed. Please convert your message to plain-text and resend it";
				f2.Rules.Add(new HtmlRule());
				f2.Enabled = false;

				Filter f3 = new Filter();
				f3.Name = "No identical messages";
				f3.Message = "This message is identical to another recently-posted message. Please only send one copy of each message";
				f3.Rules.Add(new IdenticalRule());

				// Filters are added in this order, so the announcement filter sits second although
				// it is named f5.
				_oGlobalSettings.Filters.Add(f1);
				_oGlobalSettings.Filters.Add(f5);
				_oGlobalSettings.Filters.Add(f2);
				_oGlobalSettings.Filters.Add(f3);
			}
		}

		/// <summary>
		/// Returns the site map roots that should appear on the root
		/// administration node for all host filters.
		/// </summary>
		/// <returns>An array of site map root names.</returns>
		public override string[] HostAdminSiteMapRoots
		{
			get
			{
				return new string[] 
					{
						Properties.Resources.HostAdminRoot
					};
			}
		}

		/// <summary>
		/// Returns the site map roots that should appear on the root
		/// administration node for all server filters.
		/// </summary>
		/// <returns>An array of site map root names.</returns>
		public override string[] ServerAdminSiteMapRoots
		{
			get
			{
				return new string[] 
					{
						Properties.Resources.ServerAdminRoot
					};
			}
		}
		
		/// <summary>
		/// Gets or sets the global filtering configuration settings.
		/// </summary>
		public GlobalFilteringSetting GlobalFilterSettings
		{
			get { return _oGlobalSettings; }
			set { _oGlobalSettings = value; }
		}

		/// <summary>
		/// Gets or sets the server-specific filtering configuration.
		/// </summary>
		public ServerFilteringSettings ServerSettings
		{
			get { return _oServerSettings; }
			set { _oServerSettings = value; }
		}

		/// <summary>
		/// Gets or sets the global settings.
		/// </summary>
		/// <remarks>
		/// The global settings may be populated from the database.
		/// </remarks>
		[XmlIgnore]
		public override ModuleSetting GlobalSettings
		{
			get { return _oGlobalSettings; }
			set { _oGlobalSettings = (GlobalFilteringSetting)value; }
		}

		/// <summary>
		/// Gets or sets the server-specific settings for the specified server.
		/// </summary>
		/// <remarks>
		/// Server-specific settings may be populated from the database.
		/// </remarks>
		[XmlIgnore]
		public override ModuleSetting this[VirtualServer server]
		{
			get 
			{
				// The main server has no per-server entry; its settings are the global ones.
				if(server == CoreService.Current.VirtualServerCache.MainServer)
				{
					return _oGlobalSettings;
				}
				
				ServerFilteringSetting oSettings;

				// The lookup, creation, registration and load all happen under one lock, so
				// concurrent callers for the same server never create two settings objects.
				lock(_oServerSettingsByServer.SyncRoot)
				{
					oSettings = (ServerFilteringSetting)_oServerSettingsByServer[server.ID];
					if(oSettings != null)
					{
						return oSettings;
					}

					oSettings = new ServerFilteringSetting();
					oSettings.Server = server.ID;
					_oServerSettingsByServer[server.ID] = oSettings;
					// The new setting is added both to the ID map and to the serialized list,
					// keeping the two in step.
					_oServerSettings.Add(oSettings);
					// Load runs only on first access; later calls return the cached instance.
					oSettings.Load();
					return oSettings;
				}
			}
			set 
			{
				if(server == CoreService.Current.VirtualServerCache.MainServer)
				{
					_oGlobalSettings = (GlobalFilteringSetting)value;
					return;
				}

				ServerFilteringSetting oRemove;
				// Any previous setting for this server leaves the serialized list before the
				// replacement goes in, so the list holds at most one entry per server.
				lock(_oServerSettingsByServer.SyncRoot)
				{
					oRemove = (ServerFilteringSetting)_oServerSettingsByServer[server.ID];
					if(oRemove != null)
					{
						_oServerSettings.Remove(oRemove);
					}

					_oServerSettingsByServer[server.ID] = (ServerFilteringSetting)value;
					_oServerSettings.Add(value);
				}
			}
		}

		/// <summary>
		/// Returns a boolean indicating if the settings is specific to the specified virtual server.
		/// </summary>
		/// <param name="server">The server to check for.</param>
		/// <returns>True if the settings apply to the specified server in some manner; otherwise false.</returns>
		public override bool DefinesServer(VirtualServer server)
		{
			// Every server is reported as defined, because any server can carry its own filters.
			return true;
		}
		
		/// <summary>
		/// Returns the filters that apply to the specified server.
		/// </summary>
		/// <param name="server">The server.</param>
		public FilterCollection GetFilters(VirtualServer server)
		{
			return GetFilters(server, true);
		}
		
		/// <summary>
		/// Returns the filters that apply to the specified server.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="includeGlobalFilters">True to include ALL global filters; otherwise False to only include server-specific filters.</param>
		public FilterCollection GetFilters(VirtualServer server, bool includeGlobalFilters)
		{
			// Reading through the indexer creates and loads the server's settings if they do not
			// exist yet.
			ServerFilteringSetting oServerSettings = (ServerFilteringSetting)this[server];
			// For the main server the server settings already are the globals, so merging would
			// list each global filter twice.
			if(includeGlobalFilters == false || server == CoreService.Current.VirtualServerCache.MainServer)
			{
				return oServerSettings.Filters;
			}
			else
			{
				// Global filters come first, then server filters, in a new collection, so adding
				// to the result never changes either source.
				FilterCollection oReturn = new FilterCollection();
				foreach(Filter f in _oGlobalSettings.Filters)
				{
					oReturn.Add(f);
				}
				foreach(Filter f in oServerSettings.Filters)
				{
					oReturn.Add(f);
				}
				return oReturn;
			}
		}

		/// <summary>
		/// Creates a new rule instance.
		/// </summary>
		/// <param name="type">The type of the rule.</param>
		/// <returns>A newly created <see cref="Rule"/> instance.</returns>
		public Rule CreateRule(string type)
		{
			return _oGlobalSettings.CreateRule(type);
		}

		/// <summary>
		/// Creates a new action instance.
		/// </summary>
		/// <param name="type">The type of the action.</param>
		/// <returns>A newly created <see cref="Action"/> instance.</returns>
		public Action CreateAction(string type)
		{
			return _oGlobalSettings.CreateAction(type);
		}

		/// <summary>
		/// Contains a filter setting for a virtual server.
		/// </summary>
		public class ServerFilteringSetting : ModuleSetting
		{
			private int _iServer;
			private FilterCollection _oFilters;

			/// <summary>
			/// Constructs a new <see cref="ServerFilteringSetting"/> instance.
			/// </summary>
			public ServerFilteringSetting()
			{
				_oFilters = new FilterCollection();
			}
			
			/// <summary>
			/// Gets or sets the ID of the server.
			/// </summary>
			public int Server
			{
				get { return _iServer; }
				set { _iServer = value; }
			}
			
			/// <summary>
			/// Gets or sets a collection of filters.
			/// </summary>
			public FilterCollection Filters
			{
				get { return _oFilters; }
				set { _oFilters = value; }
			}

			/// <summary>
			/// Loads the settings.
			/// </summary>
			public override void Load()
			{
				// Rule and action details are rebuilt after the base load for each filter.
				base.Load ();

				foreach(Filter filter in Filters)
				{
					filter.LoadRuleDetails(filter.RuleDetails);
					filter.LoadActionDetails(filter.ActionDetails);
				}
			}
		}

		/// <summary>
		/// Contains global filter settings.
		/// </summary>
		public class GlobalFilteringSetting : ServerFilteringSetting
		{
			private Type[] _oCoreRules;
			private PluginConfigurations _oPluginRules;

			private Type[] _oCoreActions;
			private PluginConfigurations _oPluginActions;

			/// <summary>
			/// Constructs a new <see cref="GlobalFilteringSetting"/> instance.
			/// </summary>
			public GlobalFilteringSetting()
			{
				_oCoreRules = new Type[] {	
											typeof(NewsgroupRule),
											typeof(SizeRule),
											typeof(CrossPostingRule),
											typeof(UsernameRule),
											typeof(QuotingRule),
											typeof(NewThreadRule),
											typeof(KeywordRule),
											typeof(IPAddressRule),
											typeof(HtmlRule),
											typeof(HeaderRule),
											typeof(AttachmentRule),
											typeof(IdenticalRule)
										 };
				_oPluginRules = new PluginConfigurations();

				_oCoreActions = new Type[] {
											typeof(AddHeaderAction),
											typeof(DeleteHeaderAction),
											};
				_oPluginActions = new PluginConfigurations();
			}
			
			/// <summary>
			/// Gets or sets the collection of script configurations that define plugin rules.
			/// </summary>
			public PluginConfigurations RulePlugins
			{
				get { return _oPluginRules; }
				set { _oPluginRules = value; }
			}

			/// <summary>
			/// Returns an array of rule types supported by this server.
			/// </summary>
			[XmlIgnore]
			internal Type[] RuleTypes
			{
				get { return GetTypes(_oCoreRules, RulePlugins); }
			}

			/// <summary>
			/// Returns an array of plugin details for rule types supported by this server.
			/// </summary>
			[XmlIgnore]
			public PluginDetails[] RuleTypeDetails
			{
				get { return GetPluginDetails(RuleTypes); }
			}

			/// <summary>
			/// Creates a new rule instance.
			/// </summary>
			/// <param name="type">The type of the rule.</param>
			/// <returns>A newly created <see cref="Rule"/> instance.</returns>
			public Rule CreateRule(string type)
			{
				// Core types match on full type name, while plugins match on class name only; core
				// types are checked first, so they win on a clash.
				foreach(Type t in _oCoreRules)
				{
					if(t.FullName == type)
					{
						return (Rule)Activator.CreateInstance(t);
					}
				}

				foreach(PluginConfiguration cfg in RulePlugins)
				{
					if(cfg.ClassName == type)
					{
						return (Rule)cfg.CreateInstance();
					}
				}

				// Returns null, not an exception, for an unknown type name.
				return null;
			}

			/// <summary>
			/// Gets or sets the configuration for action plugins.
			/// </summary>
			public PluginConfigurations ActionPlugins
			{
				get { return _oPluginActions; }
				set { _oPluginActions = value; }
			}

			/// <summary>
			/// Returns an array of action types supported by this server.
			/// </summary>
			[XmlIgnore]
			internal Type[] ActionTypes
			{
				get { return GetTypes(_oCoreActions, ActionPlugins); }
			}

			/// <summary>
			/// Returns an array of plugin details for action types supported by this server.
			/// </summary>
			[XmlIgnore]
			public PluginDetails[] ActionTypeDetails
			{
				get { return GetPluginDetails(ActionTypes); }
			}

			/// <summary>
			/// Creates a new action instance.
			/// </summary>
			/// <param name="type">The type of the action.</param>
			/// <returns>A newly created <see cref="Action"/> instance.</returns>
			public Action CreateAction(string type)
			{
				foreach(Type t in _oCoreActions)
				{
					if(t.FullName == type)
					{
						return (Action)Activator.CreateInstance(t);
					}
				}

				foreach(PluginConfiguration cfg in ActionPlugins)
				{
					if(cfg.ClassName == type)
					{
						return (Action)cfg.CreateInstance();
					}
				}

				return null;
			}

			/// <summary>
			/// Core types always come first; a plugin whose type cannot load is logged as a warning
			/// and left out, and one whose type is null is skipped without logging.
			/// </summary>
			private Type[] GetTypes(Type[] baseTypes, PluginConfigurations pluginTypes)
			{
				ArrayList aRules = new ArrayList(baseTypes);
				Type tType;
				foreach(PluginConfiguration plgRule in pluginTypes)
				{
					try
					{
						tType = plgRule.Type;
						if(tType != null)
						{
							aRules.Add(tType);
						}
					}
					catch(Exception ex)
					{
						CoreService.Current.LogError(
							string.Format("Error loading filter plugin - {0}", ex.Message),
							System.Diagnostics.EventLogEntryType.Warning,
							FailureTypes.Filtering,
							FailureCategories.SystemError
							);
					}
				}

				return (Type[])aRules.ToArray(typeof(Type));
			}
			private PluginDetails[] GetPluginDetails(Type[] types)
			{
				ArrayList aResult = new ArrayList();
				PluginDetails details;
				
				foreach(Type t in types)
				{
					details = new PluginDetails();
					details.Name = t.FullName;
					
					// Types without a Description attribute get an empty description instead of
					// null.
					object[] attribs = t.GetCustomAttributes(typeof(DescriptionAttribute), false);
					if(attribs.Length > 0)
					{
						details.Description = ((DescriptionAttribute)attribs[0]).Description;
					}
					else
					{
						details.Description = string.Empty;
					}

					aResult.Add(details);
				}

				return (PluginDetails[])aResult.ToArray(typeof(PluginDetails));
			}
		}

		/// <summary>
		/// Contains a collection of <see cref="ServerFilteringSetting"/> instances.
		/// </summary>
		public class ServerFilteringSettings : RemoteCollection
		{
			/// <summary>
			/// Constructs a new <see cref="ServerFilteringSettings"/> instance.
			/// </summary>
			public ServerFilteringSettings()
			{
			}

			/// <summary>
			/// Gets or sets the <see cref="ServerFilteringSetting"/> at the specified index.
			/// </summary>
			/// <remarks>
			/// This property provides the ability to access a specific element in the collection by using 
			/// the following syntax: <c>myCollection[index]</c>.
			/// </remarks>
			/// <param name="index">The index.</param>
			/// <returns>A <see cref="ServerFilteringSetting"/> instance.</returns>
			public new ServerFilteringSetting this[int index]
			{
				get { return (ServerFilteringSetting)base[index]; }
				set { base[index] = value; }
			}
		}

		private GlobalFilteringSetting _oGlobalSettings;
		private ServerFilteringSettings _oServerSettings;
		private Hashtable _oServerSettingsByServer;
	}

	/// <summary>
	/// Contains a collection of <see cref="Filter"/> instances.
	/// </summary>
	public class FilterCollection : RemoteCollection<Filter>
	{
		/// <summary>
		/// Constructs a new <see cref="FilterCollection"/> instance.
		/// </summary>
		public FilterCollection()
		{
		}

		/// <summary>
		/// Gets or sets the <see cref="Filter"/> instance at the specified index.
		/// </summary>
		/// <remarks>
		/// This property provides the ability to access a specific element in the collection by using 
		/// the following syntax: <c>myCollection[index]</c>.
		/// </remarks>
		/// <param name="index">The index.</param>
		/// <returns>An <see cref="Filter"/> instance.</returns>
		public new Filter this[int index]
		{
			get { return (Filter)base[index]; }
			set { base[index] = value; }
		}
		
		/// <summary>
		/// Creates a new <see cref="Filter"/> instance.
		/// </summary>
		/// <returns>An instance of <see cref="Filter"/>.</returns>
		/// <remarks>
		/// This method is provided to remoting clients to create new filter instances. It is not used on the server.
		/// </remarks>
		public Filter CreateNew()
		{
			return new Filter();
		}
	}

	/// <summary>
	/// Defines the options for a filter matching string comparison
	/// </summary>
	public enum StringComparison
	{
		/// <summary>
		/// When matching the result of the condition, equal to the item specified.
		/// </summary>
		Equals,

		/// <summary>
		/// When matching the result of the condition, not the equal to the item specified.
		/// </summary>
		NotEquals,

		/// <summary>
		/// When matching the result of the condition, contains the item specified.
		/// </summary>
		Contains,

		/// <summary>
		/// When matching the result of the condition, does not contain the item specified.
		/// </summary>
		DoesNotContain
	}
}
