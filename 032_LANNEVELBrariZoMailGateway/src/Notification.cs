using System;
using System.Web;
using System.Web.UI;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.MailGateway
{
	/// <summary>
	/// A user's request for mail about new posts, either in groups matching a wildmat or in a
	/// thread identified by a message ID.
	/// </summary>
	public class Notification : MarshalByRefObject, LANNEVEL.Common.Collections.IObjectWithIdentity
	{
		#region Instance Variables
		private bool _bEnabled;
		private Guid _oID;
		private string _strEmail;
		private string _strNewsgroup;
		private string _strMessageID;
		private string _strSubject;
		private Wildmat _oWildmat;
		#endregion

		#region Constructors
		/// <summary>
		/// Each new notification gets a fresh ID, used in the confirm and delete links.
		/// </summary>
		public Notification()
		{
			_oID = Guid.NewGuid();
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets a value that controls if this notification is enabled
		/// </summary>
		/// <remarks>
		/// If this property is false, no notifications will be sent to the user. If this property is true,
		/// the user will be sent notifications if a new article is posted that matches the criteria.
		/// </remarks>
		public bool Enabled
		{
			get
			{
				return _bEnabled;
			}
			set
			{
				_bEnabled = value;
			}
		}

		/// <summary>
		/// Gets or sets a globally unique identifier for this notification
		/// </summary>
		public Guid ID
		{
			get
			{
				return _oID;
			}
			set
			{
				_oID = value;
			}
		}

		/// <summary>
		/// Gets or sets the email addresses to which the messages wull be sent
		/// </summary>
		public string Email
		{
			get
			{
				return _strEmail;
			}
			set
			{
				_strEmail = value;
			}
		}

		/// <summary>
		/// Gets or sets the newsgroups to which this notification applies
		/// </summary>
		public string Newsgroup
		{
			get
			{
				return _strNewsgroup;
			}
			set
			{
				_strNewsgroup = value;
				// Setting a newsgroup pattern makes this a group notification; while no pattern is
				// compiled, matching falls back to the thread's message ID.
				_oWildmat = Wildmat.Compile(value);
			}
		}

		public string MessageID
		{
			get
			{
				return _strMessageID;
			}
			set
			{
				_strMessageID = value;
			}
		}
		/// <summary>
		/// Gets or sets the subject of the thread to which this notification applies
		/// </summary>
		public string Subject
		{
			get
			{
				return _strSubject;
			}
			set
			{
				_strSubject = value;
			}
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Returns false while unconfirmed and for articles posted by the subscriber themselves, so
		/// nobody is told of their own posts.
		/// </summary>
		internal bool Matches(NewsArticle article, string newsgroups)
		{
			if (!Enabled)
			{
				return false;
			}

			if (article.ClientArticle.FromEMail == Email)
			{
				return false;
			}

			if (_oWildmat != null)
			{
				// A group notification never matches when the article's newsgroup list is unknown.
				if (newsgroups == null)
				{
					return false;
				}

				if (_oWildmat.Match(newsgroups))
				{
					return true;
				}
			}
			else
			{
				// A thread notification matches any reply whose full reference chain includes the
				// watched message ID.
				foreach (string strReference in article.ClientArticle.FullReferences)
				{
					if (strReference == MessageID)
					{
						return true;
					}
				}
			}

			return false;
		}
		#endregion
	}

	public class NotificationCollection : LANNEVEL.Common.Collections.RemoteCollection<Notification>
	{
		#region Constructors
		public NotificationCollection()
		{
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Returns the notificaiton at the specified zero-based index
		/// </summary>
		public new Notification this[int index]
		{
			get
			{
				return base[index];
			}
			set
			{
				base[index] = value;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Creates a new notification that can be added to this collection
		/// </summary>
		/// <returns>The new notification</returns>
		public Notification CreateNew()
		{
			return new Notification();
		}
		#endregion
	}
}
