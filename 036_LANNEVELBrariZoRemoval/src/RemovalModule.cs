/*
 * Controls who may delete a stored article through a later posting that cancels, replaces or
 * supersedes it. Before a POST runs, BeforeExecuteCommand stamps the outgoing article. An ordinary
 * post gets a Cancel-Lock header derived from the poster's user name and its own message id, and a
 * removal post gets the matching Cancel-Key for its target. After the post is accepted,
 * AfterExecuteCommand finds the target and calls CanCancelMessage. That method grants removal by
 * newsgroup permission, by a rule that allows it, or by a rule that asks for a Cancel-Key matching
 * the target's Cancel-Lock.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;

using LANNEVEL.Common.Collections;

using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Removal {
	[BrariZoModule("Removal", "Allows articles to be deleted by users or administrators", 5, 0, int.MaxValue - 1, int.MaxValue)]
	public class RemovalModule : MarshalByRefObject, IModuleServer {
		/// <summary>
		/// Custom newsgroup permission name; a user holding it in any of the target article's
		/// groups may remove it without a key or a rule.
		/// </summary>
		const string CANCEL_PERMISSION = "Cancel articles";

		RemovalSettings _oRemovalSettings;

		/// <summary>
		/// Shared by all three hash helpers; every use is wrapped in lock(_oSHA1) because one hash
		/// algorithm instance must not run concurrent computations.
		/// </summary>
		SHA1 _oSHA1;

		public RemovalModule() {
			// Registered so the permission can be granted per newsgroup; CanCancelMessage checks
			// it under the same name.
			AccessControlModule.RegisterCustomNewsgroupPermission(CANCEL_PERMISSION);
			_oSHA1 = new SHA1CryptoServiceProvider();
		}

		public RemovalSettings RemovalSettings {
			get { return (RemovalSettings) Settings; }
		}

		public ModuleSettings Settings {
			get {
				// Created on first read with defaults: one global rule for all groups with Cancel
				// set to Authenticate, while Replaces and Supersedes stay at Deny.
				if (_oRemovalSettings == null) {
					_oRemovalSettings = new RemovalSettings(true);
				}
				return _oRemovalSettings;
			}
			set { _oRemovalSettings = (RemovalSettings) value; }
		}

		public void ServerStarted(VirtualServer server) {
		}

		public void UserConnected(ConnectionData connection, ResponseData response) {
		}

		/// <summary>
		/// Builds the key this user would send for the article and runs the same test a real cancel
		/// posting gets.
		/// </summary>
		public bool CanCancelMessage(ConnectionData connection, string messageid) {
			return CanCancelMessage(connection, messageid, "sha1:" + ComputeCancelKey(connection.UserName, messageid), true, false, false);
		}

		/// <summary>
		/// The cancel, replace and supersede flags pick the rule field; if several are true, cancel
		/// wins, then replace. Returns false at once when the target is not stored.
		/// </summary>
		private bool CanCancelMessage(ConnectionData connection, string messageid, string cancelKey, bool cancel, bool replace, bool supersede) {
			NewsArticle oldArticle = connection.VirtualServer.Articles[messageid];
			if (oldArticle == null) {
				return false;
			}

			bool authed = false;

			string groupList = oldArticle.Newsgroups;
			string[] groups = groupList.Split(',');
			// Permission in any one listed group is enough; groups unknown to the server are
			// skipped.
			foreach (string newsgroup in groups) {
				Newsgroup ng = connection.VirtualServer.Newsgroups[newsgroup];
				if (ng != null && AccessControlModule.Current.HasCustomNewsgroupPermission(connection, ng, CANCEL_PERMISSION)) {
					authed = true;
					break;
				}
			}

			if (!authed) {
				// Verify the cancel key
				string[] keys;
				if (cancelKey == null) {
					keys = new string[0];
				} else {
					// Each token of the Cancel-Key header, such as sha1:K, becomes the lock it
					// should open; ComputeCancelLock keeps the type prefix and hashes only the
					// part after the colon.
					keys = cancelKey.Split(' ', '\t');
				}

				string[] locks = new string[keys.Length];
				for (int c = 0; c < keys.Length; c++) {
					locks[c] = ComputeCancelLock(keys[c].Trim());
				}

				string lockHeader = oldArticle.GetSingleHeaderString(Headers.CancelLock);
				string[] articleLocks;
				if (lockHeader == null) {
					articleLocks = new string[0];
				} else {
					articleLocks = lockHeader.Split(' ', '\t');
				}
				bool keyMatches = false;
				foreach (string articleLock in articleLocks) {
					// Lock entries without a type prefix are ignored; for sha1:L the type is sha1
					// and the value is L.
					if (articleLock.IndexOf(":") < 0) {
						continue;
					}
					string lockType = articleLock.Substring(0, articleLock.IndexOf(":")).Trim();
					string lockValue = articleLock.Substring(articleLock.IndexOf(":") + 1).Trim();
					foreach (string computedLock in locks) {
						string computedType = computedLock.Substring(0, computedLock.IndexOf(":"));
						string computedValue = computedLock.Substring(computedLock.IndexOf(":") + 1);
						// Types compare case-insensitively and values exactly, so SHA1:L matches a
						// computed sha1:L but sha1:l does not.
						if (CaseInsensitiveComparer.DefaultInvariant.Compare(lockType, computedType) == 0 && lockValue == computedValue) {
							keyMatches = true;
							break;
						}
					}
					if (keyMatches) {
						break;
					}
				}

				// Rules are tried per group of the target article, global rules before the
				// server's own; the first enabled matching rule that grants ends both loops.
				string ruleGroupList = oldArticle.Newsgroups;
				string[] ruleGroups = ruleGroupList.Split(',');
				foreach (string ruleGroup in ruleGroups) {
					foreach (RemovalRule rule in _oRemovalSettings.GetRules(connection.VirtualServer)) {
						if (rule.Enabled && rule.AppliesTo(ruleGroup)) {
							RemovalOption action;
							if (cancel) {
								action = rule.Cancel;
							} else if (replace) {
								action = rule.Replaces;
							} else {
								action = rule.Supersedes;
							}
							// Deny only means this rule grants nothing; a later rule or group can
							// still allow removal.
							if (action != RemovalOption.Deny) {
								if (action == RemovalOption.Allow) {
									authed = true;
									break;
								} else if (action == RemovalOption.Authenticate) {
									if (keyMatches) {
										authed = true;
										break;
									}
								}
							}
						}
					}
					if (authed) {
						break;
					}
				}
			}

			return authed;
		}

		public void BeforeExecuteCommand(ConnectionData connection) {
			// Runs only for a POST carrying an article, from a user whose name is valid, while the
			// response code still reads BadCommand.
			if (connection.CurrentCommand.PostedArticle != null &&
				connection.CurrentResponse.ResponseCode == ResponseCode.BadCommand && connection.UserNameValid &&
				CaseInsensitiveComparer.DefaultInvariant.Compare(connection.CurrentCommand.Command, "POST") == 0) {
				string control = connection.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.Control);
				string xCancel = connection.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.Cancel);
				string xReplaces = connection.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.Replaces);
				string xSupersedes = connection.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.Supersedes);
				if (control != null) {
					// A Control header such as "cancel <id>" splits into two tokens and overrides
					// the matching header; any other token count leaves the headers as read.
					string[] parts = control.Split(' ', '\t');
					if (parts.Length == 2) {
						string command = parts[0];
						if (CaseInsensitiveComparer.DefaultInvariant.Compare(command, "cancel") == 0) {
							xCancel = parts[1];
						} else if (CaseInsensitiveComparer.DefaultInvariant.Compare(command, "replaces") == 0) {
							xReplaces = parts[1];
						} else if (CaseInsensitiveComparer.DefaultInvariant.Compare(command, "supersedes") == 0) {
							xSupersedes = parts[1];
						}
					}
				}

				// Ordinary post: the lock is the hash of the hash of user name plus its own
				// message id, appended after any lock the poster supplied.
				if (xCancel == null && xReplaces == null && xSupersedes == null) {
					string cancelLock = "sha1:" + ComputeCancelLock(connection.UserName, connection.CurrentCommand.PostedArticle.MessageID);

					string prevcl = connection.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.CancelLock);
					if (prevcl != null) {
						cancelLock = prevcl + " " + cancelLock;
					}

					connection.CurrentCommand.PostedArticle.SetHeaderValue(Headers.CancelLock, cancelLock);
				} else {
					string msgSave;

					// Only one target gets a key, chosen in the order cancel, replaces,
					// supersedes.
					if (xCancel != null) {
						msgSave = xCancel;
					} else if (xReplaces != null) {
						msgSave = xReplaces;
					} else {
						msgSave = xSupersedes;
					}

					// The key is the single hash of user name plus target id, so hashing it once
					// more gives the lock stamped on the target when the same user posted it.
					string key = "sha1:" + ComputeCancelKey(connection.UserName, msgSave);

					string prevck = connection.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.CancelKey);
					if (prevck != null) {
						key = prevck + " " + key;
					}

					connection.CurrentCommand.PostedArticle.SetHeaderValue(Headers.CancelKey, key);
				}
			}
		}

		public void AfterExecuteCommand(ConnectionData connection) {
			if (connection.CurrentCommand.PostedArticle != null) {
				// Acts only after one of the three accepting response codes, so a refused post
				// deletes nothing.
				if (connection.CurrentResponse.ResponseCode == ResponseCode.ArticlePosted || connection.CurrentResponse.ResponseCode == ResponseCode.ArticleStreamed ||
					connection.CurrentResponse.ResponseCode == ResponseCode.ArticleTransfered) {
					string control = connection.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.Control);
					string xCancel = connection.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.Cancel);
					string xReplaces = connection.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.Replaces);
					string xSupersedes = connection.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.Supersedes);
					if (control != null) {
						string[] parts = control.Split(' ', '\t');
						if (parts.Length == 2) {
							string command = parts[0];
							if (CaseInsensitiveComparer.DefaultInvariant.Compare(command, "cancel") == 0) {
								xCancel = parts[1];
							} else if (CaseInsensitiveComparer.DefaultInvariant.Compare(command, "replaces") == 0) {
								xReplaces = parts[1];
							} else if (CaseInsensitiveComparer.DefaultInvariant.Compare(command, "supersedes") == 0) {
								xSupersedes = parts[1];
							}
						}
					}

					string messageid;

					if (xCancel != null) {
						messageid = xCancel;
					} else if (xReplaces != null) {
						messageid = xReplaces;
					} else if (xSupersedes != null) {
						messageid = xSupersedes;
					} else {
						return;
					}

					NewsArticle full = connection.VirtualServer.Articles[messageid];
					if (full == null) {
						connection.CurrentResponse.ResponseLine = string.Format("Article {0} could not be found to remove", messageid);
						return;
					}

					// Checks the Cancel-Key header stamped in BeforeExecuteCommand, plus any keys
					// the poster added, against the target's locks.
					bool authed = CanCancelMessage(connection, messageid, connection.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.CancelKey),
						xCancel != null, xReplaces != null, xSupersedes != null);

					if (authed) {
						// The response code is left as is; only the text line reports whether the
						// delete happened.
						full.Delete();
						connection.CurrentResponse.ResponseLine = "Article deleted successfully";
					} else {
						connection.CurrentResponse.ResponseLine = "You do not have permission to delete this article";
					}
				}
			}
		}

		public void UserDisconnected(ConnectionData connection) {
		}

		public void ServerStopped(VirtualServer server) {
		}

		/// <summary>
		/// User name and message id are joined with no separator, encoded as UTF-8 and hashed,
		/// giving a Base64 SHA1 digest.
		/// </summary>
		private string ComputeCancelKey(string username, string messageID) {
			string o = username + messageID;
			lock (_oSHA1) {
				o = Convert.ToBase64String(_oSHA1.ComputeHash(Encoding.UTF8.GetBytes(o)));
			}
			return o;
		}

		/// <summary>
		/// Hashes the Base64 text of the key once more; CanCancelMessage reaches the same value
		/// from a posted key through ComputeCancelLock(string).
		/// </summary>
		private string ComputeCancelLock(string username, string messageID) {
			string o = ComputeCancelKey(username, messageID);
			lock (_oSHA1) {
				o = Convert.ToBase64String(_oSHA1.ComputeHash(Encoding.UTF8.GetBytes(o)));
			}
			return o;
		}

		private string ComputeCancelLock(string key) {
			// With no colon IndexOf returns -1, so the prefix is empty, the whole key is hashed,
			// and the result starts with ":", matching only a lock entry with an empty type.
			string prefix = key.IndexOf(":") < 0 ? "" : key.Substring(0, key.IndexOf(":"));
			string ckey = key.Substring(key.IndexOf(":") + 1);
			lock (_oSHA1) {
				ckey = Convert.ToBase64String(_oSHA1.ComputeHash(Encoding.UTF8.GetBytes(ckey)));
			}
			return prefix + ":" + ckey;
		}
	}
}
