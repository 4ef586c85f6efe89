/*
 * Describes an outgoing blog feed, meaning its target API, blog id and credentials, and sends
 * articles through the client that matches its Format.
 */
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Blogging
{
	public class PushFeed : Feed
	{
		#region Fields

		private BlogFeedAPI _eFormat;
		private string _strBlogID;
		private string _strUsername;
		private string _strPassword;

		#endregion

		#region Constructor

		public PushFeed(BlogFeed feed)
			: base(feed)
		{
		}

		/// <summary>
		/// Passes no BlogFeed to the base.
		/// </summary>
		public PushFeed()
			: base(null)
		{
		}


		#endregion

		#region Properties

		public BlogFeedAPI Format
		{
			get
			{
				return _eFormat;
			}
			set
			{
				_eFormat = value;
			}
		}


		public string BlogID
		{
			get
			{
				return _strBlogID ;
			}
			set
			{
				_strBlogID = value;
			}
		}

		public string Username
		{	
			get
			{
				return _strUsername;
			}
			set
			{
				_strUsername = value;
			}
		}

		public string Password
		{
			get
			{
				return _strPassword;
			}
			set
			{
				_strPassword = value;
			}
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Does nothing when no Url is set or when Format is neither Atom nor Blogger. Both clients
		/// log their own failures once the request is under way.
		/// </summary>
		internal void SendArticle(NewsArticle article)
		{
			if(Url == null || Url == string.Empty)
				return;

			switch(Format)
			{
				case BlogFeedAPI.Atom:
					AtomClient.SendArticle(this, article);
					break;
				case BlogFeedAPI.Blogger:
					BloggerClient.SendArticle(this, article);
					break;
				default:
					break;
			}
		}

		#endregion
	}
}
