/*
 * Holds the settings and runtime parts of one blog feed: identity, newsgroup pattern, credentials,
 * a pull side, a push side and a terminate event. Start and Stop drive the event and the pull side
 * together. SendArticle forwards an article to the push side only when its newsgroups match the
 * compiled pattern. The collection class gives typed access to feeds.
 */
using System;
using System.Threading;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Blogging {
	public class BlogFeed: MarshalByRefObject, IObjectWithIdentity {
		Guid _oID;
		bool _bEnabled;
		string _strName;
		string _strNewsgroup;
		Wildmat _oWildmat;
		string _strUsername;
		string _strPassword;
		ManualResetEvent _oTerminateEvent;
		PullFeed _oPullFeed;
		PushFeed _oPushFeed;

		public BlogFeed() {
			_oID = Guid.NewGuid();
			_bEnabled = true;
			_oTerminateEvent = new ManualResetEvent(false);
			_oPullFeed = new PullFeed(this);
			_oPushFeed = new PushFeed(this);
		}

		public Guid ID {
			get { return _oID; }
			set { _oID = value; }
		}

		public bool Enabled {
			get { return _bEnabled; }
			set { _bEnabled = value; }
		}

		public string Name {
			get { return _strName; }
			set { _strName = value; }
		}

		public string Newsgroup {
			get { return _strNewsgroup; }
			set {
				_strNewsgroup = value;
				// The wildmat is recompiled on each set so it stays in step with the text. It
				// stays null until Newsgroup is first set, so SendArticle needs a newsgroup
				// assigned first.
				_oWildmat = Wildmat.Compile(value);
			}
		}

		public string Username {
			get { return _strUsername; }
			set { _strUsername = value; }
		}

		public string Password {
			get { return _strPassword; }
			set { _strPassword = value; }
		}

		internal ManualResetEvent TerminateEvent {
			get { return _oTerminateEvent; }
		}

		public PullFeed PullFeed {
			get { return _oPullFeed; }
			set {
				// The new pull feed is pointed back at this owner before it is stored, and a null
				// value throws here.
				value.BlogFeed = this;
				_oPullFeed = value;
			}
		}

		public PushFeed PushFeed {
			get { return _oPushFeed; }
			set {
				value.BlogFeed = this;
				_oPushFeed = value;
			}
		}

		internal void SendArticle(NewsArticle article) {
			// Articles go out only when a push side exists and the article's Newsgroups header
			// matches the compiled pattern.
			if (PushFeed != null && _oWildmat.Match(article.Newsgroups)) {
				PushFeed.SendArticle(article);
			}
		}

		internal void Start() {
			// The event is cleared before the pull side starts, and Stop sets it before the pull
			// side is stopped.
			TerminateEvent.Reset();
			PullFeed.Start();
		}

		internal void Stop() {
			TerminateEvent.Set();
			PullFeed.Stop();
		}
	}

	public class BlogFeedCollection: RemoteCollection<BlogFeed> {
		public BlogFeedCollection() {}

		public new BlogFeed this[int index] {
			get { return (BlogFeed) base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Returns a new feed without adding it to this collection.
		/// </summary>
		public BlogFeed CreateNew() {
			return new BlogFeed();
		}
	}
}
