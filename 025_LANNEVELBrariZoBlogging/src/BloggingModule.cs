/*
 * Blogging module hooked into the news server life cycle. A static count of running virtual
 * servers is shared by every module instance. It starts all feeds when the first server starts and
 * stops them when the last one stops. Before each command, an article being posted is offered to
 * every configured feed except the one whose pull connection is doing the posting.
 */
using System.Threading;
using LANNEVEL.Common.Net;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Blogging {
	[BrariZoModule("Blogging", "Provides access to your newsgroups via RSS and Atom", 5, 0, 2147483646, 0)]
	public class BloggingModule: IModuleServer {
		BloggingSettings _oBloggingSettings;
		/// <summary>
		/// Changed only through Interlocked, so concurrent server starts and stops keep the count
		/// right.
		/// </summary>
		static long _lRunningServers;

		public BloggingModule() {
		}

		public BloggingSettings BloggingSettings {
			get { return (BloggingSettings) Settings; }
		}

		#region IModuleServer Members

		public LANNEVEL.BrariZo.Common.ModuleSettings Settings {
			get {
				// Settings are created on first read when none were assigned.
				if (_oBloggingSettings == null) {
					_oBloggingSettings = new BloggingSettings();
				}
				return _oBloggingSettings;
			}
			set { _oBloggingSettings = (BloggingSettings) value; }
		}

		public void ServerStarted(VirtualServer server) {
			if (Interlocked.Increment(ref _lRunningServers) == 1) {
				BloggingSettings.StartFeeds();
			}
		}

		public void UserConnected(ConnectionData connection, ResponseData response) {
		}

		public void BeforeExecuteCommand(ConnectionData connection) {
			// Acts only when the command carries a posted article and its response code is still
			// BadCommand at this point.
			if (connection.CurrentCommand.PostedArticle != null && connection.CurrentResponse.ResponseCode == ResponseCode.BadCommand) {
				// Send off this article to any feeds we have
				foreach (BlogFeed oFeed in BloggingSettings.Feeds) {
					// Skipping the feed's own pull connection keeps an article pulled from a blog
					// from being pushed straight back to it.
					if (oFeed.PullFeed.Connection != connection) {
						oFeed.SendArticle(connection.CurrentCommand.PostedArticle);
					}
				}
			}
		}

		public void AfterExecuteCommand(ConnectionData connection) {
		}

		public void UserDisconnected(ConnectionData connection) {
		}

		public void ServerStopped(VirtualServer server) {
			if (Interlocked.Decrement(ref _lRunningServers) == 0) {
				BloggingSettings.StopFeeds();
			}
		}

		#endregion

		internal static bool FeedsRunning {
			get { return _lRunningServers > 0; }
		}
	}

	public enum BlogFeedFormat {
		RSS,
		RDF,
		Atom,
		Atom1
	}

	public enum BlogFeedAPI {
		Blogger,
		Atom
	}

	public enum BlogTitleType {
		Name,
		FriendlyName,
		Description
	}
}
