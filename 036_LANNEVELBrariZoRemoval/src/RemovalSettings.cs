/*
 * Holds the removal rules for the whole service and for each virtual server, and runs article
 * searches. RemovalSettings keeps one global RemovalSetting, a list of per-server settings and a
 * hashtable from server id to setting; Load rebuilds the hashtable from the list. GetRules merges
 * global and server rules in that order for CanCancelMessage. FindArticles returns an empty
 * collection at once and fills it from thread-pool work, reporting through the Progress callback.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

using LANNEVEL.Common.Collections;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Removal {
	public class RemovalSettings : ModuleSettings {
		RemovalSetting _oGlobalSettings;

		RemovalSettingCollection _oServerSettings;
		Hashtable _oServerSettingsByServer;

		public RemovalSettings() {
			_oGlobalSettings = new RemovalSetting();

			_oServerSettings = new RemovalSettingCollection();
			_oServerSettingsByServer = new Hashtable();
		}

		/// <summary>
		/// With defaults, one global rule covers all groups and lets a cancel through only with a
		/// matching key; replace and supersede stay denied.
		/// </summary>
		public RemovalSettings(bool useDefaults) : this() {
			if (useDefaults) {
				RemovalRule global_rule = new RemovalRule();
				global_rule.Newsgroups = "*";
				global_rule.Cancel = RemovalOption.Authenticate;
				_oGlobalSettings.Rules.Add(global_rule);
			}
		}

		#region Policy

		public override string[] ServerAdminSiteMapRoots {
			get {
				string[] rval = new string[1];
				rval[0] = Properties.Resources.ServerAdminDeleteRoot;
				return rval;
			}
		}

		#endregion

		#region Server Properties

		public RemovalSetting GlobalSetting {
			get { return _oGlobalSettings; }
			set { _oGlobalSettings = value; }
		}

		public RemovalSettingCollection ServerSettings {
			get { return _oServerSettings; }
			set { _oServerSettings = value; }
		}

		/// <summary>
		/// Rebuilds the id lookup from the list, dropping settings whose server id is no longer in
		/// the server cache before the base load runs.
		/// </summary>
		public override void Load() {
			ArrayList ar = new ArrayList();
			foreach (RemovalSetting setting in ServerSettings) {
				VirtualServer server = CoreService.Current.VirtualServerCache[setting.Server];
				if (server != null) {
					_oServerSettingsByServer[server.ID] = setting;
				} else {
					ar.Add(setting);
				}
			}
			foreach (RemovalSetting setting in ar) {
				ServerSettings.Remove(setting);
			}
			base.Load ();
		}

		[XmlIgnore]
		public override ModuleSetting GlobalSettings {
			get { return _oGlobalSettings; }
			set { _oGlobalSettings = (RemovalSetting) value; }
		}

		[XmlIgnore]
		public override ModuleSetting this[VirtualServer server] {
			get {
				// The main server always maps to the global setting.
				if (server == CoreService.Current.VirtualServerCache.MainServer) {
					return _oGlobalSettings;
				}
				RemovalSetting rval;
				// On first request for a server a fresh setting is made and put in both the map
				// and the list under the lock, so concurrent callers get the same instance.
				lock (_oServerSettingsByServer.SyncRoot) {
					rval = (RemovalSetting) _oServerSettingsByServer[server.ID];
					if (rval != null) {
						return rval;
					}
					rval = new RemovalSetting();
					rval.Server = server.ID;
					_oServerSettingsByServer[server.ID] = rval;
					_oServerSettings.Add(rval);
					rval.Load();
					return rval;
				}
			}
			set {
				if (server == CoreService.Current.VirtualServerCache.MainServer) {
					_oGlobalSettings = (RemovalSetting) value;
				}
				// Replaces any earlier setting for the server in both the map and the list.
				lock (_oServerSettingsByServer.SyncRoot) {
					RemovalSetting current = (RemovalSetting) _oServerSettingsByServer[server.ID];
					if (current != null) {
						_oServerSettings.Remove(current);
					}
					_oServerSettingsByServer[server.ID] = (RemovalSetting) value;
					_oServerSettings.Add(value);
				}
			}
		}

		public override bool DefinesServer(VirtualServer server) {
			return true;
		}

		#endregion

		#region Search Support

		/// <summary>
		/// Returns a new collection on each call, global rules first, so they are tried before the
		/// server's own; a null server yields only the global rules.
		/// </summary>
		internal RemovalRuleCollection GetRules(VirtualServer server) {
			RemovalRuleCollection rval = new RemovalRuleCollection();
			foreach (RemovalRule rule in GlobalSetting.Rules) {
				rval.Add(rule);
			}
			if (server != null) {
				foreach (RemovalRule rule in ((RemovalSetting) this[server]).Rules) {
					rval.Add(rule);
				}
			}
			return rval;
		}

		#endregion

		#region Find Articles

		public RemoteCollection FindArticles(VirtualServer server, string id, string newsgroup, string from,
			string subject, DateTime minDate, DateTime maxDate, string body, Progress progress) {
			RemovalSetting settings = (RemovalSetting) this[server];
			return settings.FindArticles(id, newsgroup, from, subject, minDate, maxDate, body, progress);
		}

		#endregion

		public class RemovalSetting : ModuleSetting {
			int _iServer;
			RemovalRuleCollection _oRules;

			public RemovalSetting() {
				_oRules = new RemovalRuleCollection();
			}

			public int Server {
				get { return _iServer; }
				set { _iServer = value; }
			}

			public RemovalRuleCollection Rules {
				get { return _oRules; }
				set { _oRules = value; }
			}

			public RemoteCollection FindArticles(string id, string newsgroups, string from,
				string subject, DateTime minDate, DateTime maxDate, string body, Progress progress) {
				VirtualServer server = CoreService.Current.VirtualServerCache[Server];
				SearchQuery query = new SearchQuery(server);
				RemoteCollection rval = new RemoteCollection();

				try {
					if (newsgroups != null) {
						query.SearchNewsgroups(newsgroups);
					}
					if (id != null) {
						query.SearchMessageID(id);
					}
					if (from != null) {
						query.SearchAuthor(from);
					}
					if (subject != null) {
						query.SearchSubject(subject);
					}
					// DateTime.MinValue marks an unset bound; the date filter is added when either
					// bound is set.
					if (minDate != DateTime.MinValue || maxDate != DateTime.MinValue) {
						query.SearchDate(minDate, maxDate);
					}
					if (body != null) {
						query.SearchBody(body);
					}

					// The worker queues itself on the thread pool; rval is returned empty and
					// filled later.
					new FindArticlesWorker(query, rval, progress);
					return rval;
				} catch (FormatException exc) {
					new FindArticlesWorker(new FormatException(exc.Message), progress);
				}
				return rval;
			}

			/// <summary>
			/// Two pool threads cooperate: FindArticlesAsync sends the progress reports while
			/// RunQuery executes the search and signals _oQueryComplete.
			/// </summary>
			class FindArticlesWorker {
				SearchQuery _oQuery;

				System.Threading.ManualResetEvent _oQueryComplete;
				SearchResult[] _oResults;

				RemoteCollection _oArticles;
				Exception _oException;

				Progress _oProgress;

				public FindArticlesWorker(SearchQuery query, RemoteCollection articles, Progress progress) {
					_oQuery = query;

					_oQueryComplete = new System.Threading.ManualResetEvent(false);
					
					_oArticles = articles;

					_oProgress = progress;

					System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(FindArticlesAsync));
				}

				public FindArticlesWorker(Exception e, Progress progress) {
					_oException = e;

					_oProgress = progress;

					System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(FindArticlesAsync));
				}

				void FindArticlesAsync(object state) {
					try {
						if (_oException != null) {
							_oProgress(0, new ApplicationException(_oException.Message));
							return;
						}

						_oProgress(0, null);

						DateTime startedOn = DateTime.Now;

						try {
							if (_oQuery.Valid) {
								System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RunQuery));

								// Waits in one-second steps, calling progress(0, null) after each
								// so the caller sees the search is still running.
								while (!_oQueryComplete.WaitOne(TimeSpan.FromSeconds(1), false)) {
									_oProgress(0, null);
								}

								if (_oException != null) {
									_oProgress(0, new ApplicationException(_oException.Message));
									return;
								}

								// Results whose message id is not found on the main server are
								// skipped.
								foreach (SearchResult result in _oResults) {
									NewsArticle full = CoreService.Current.VirtualServerCache.MainServer.Articles[result.MessageID];
									if (full != null) {
										_oArticles.Add(full);
									}
									// The count is reported at most about once a second; startedOn
									// moves forward one second per report instead of resetting to
									// now.
									if (DateTime.Now >= startedOn + TimeSpan.FromSeconds(1)) {
										_oProgress(_oArticles.Count, null);
										startedOn += TimeSpan.FromSeconds(1);
									}
								}
							}
							// int.MaxValue is sent once all results are added, and also when the
							// query is not valid and nothing was searched.
							_oProgress(int.MaxValue, null);
						} catch (Exception e) {
							_oProgress(0, e);
						}
					} catch (Exception exc) {
						CoreService.Current.LogUnexpectedError(exc);
					}
				}

				void RunQuery(object state) {
					try {
						_oResults = _oQuery.FindMatches();
					} catch (Exception e) {
						_oException = e;
					} finally {
						// Set in finally so the waiting loop ends even when FindMatches throws.
						_oQueryComplete.Set();
					}
				}
			}
		}

		public class RemovalSettingCollection : RemoteCollection {
			public RemovalSettingCollection() {
			}

			public new RemovalSetting this[int index] {
				get { return (RemovalSetting) base[index]; }
				set { base[index] = value; }
			}
		}
	}
}
