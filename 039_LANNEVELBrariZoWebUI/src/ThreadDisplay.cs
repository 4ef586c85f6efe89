/*
 * Renders one thread of a newsgroup a page at a time through templates. CreateChildControls
 * selects the group on the current session and walks the thread tree depth-first with LoadArticle,
 * fetching only the messages whose position falls on the requested page. It then instantiates
 * FirstMessageTemplate for the lowest-numbered of those messages and ReplyTemplate for the rest,
 * each inside a MessageContainer. A pager is appended based on the total message count in the
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Web.UI
{
	[ParseChildren(true)]
	[ToolboxData("<{0}:ThreadDisplay runat=server></{0}:ThreadDisplay>")]
	public class ThreadDisplay : WebControl
	{
		private String _strNewsgroup;
		private int _iStartIndex;
		private int _iPageSize;
		private int _iPageNumber;

		private ITemplate _oFirstMessageTemplate;
		private ITemplate _oReplyTemplate;

		public ThreadDisplay()
		{
			// A missing or non-numeric PageSize setting falls back to 20 messages per page.
			if (String.IsNullOrEmpty(ConfigurationManager.AppSettings["PageSize"])
				|| !Int32.TryParse(ConfigurationManager.AppSettings["PageSize"], out _iPageSize))
			{
				_iPageSize = 20;
			}

			// Reads the current request, so construction needs an HttpContext. A missing or
			// non-numeric page parameter means page 1.
			if (String.IsNullOrEmpty(HttpContext.Current.Request.QueryString["page"])
				|| !Int32.TryParse(HttpContext.Current.Request.QueryString["page"], out _iPageNumber))
			{
				_iPageNumber = 1;
			}
		}
		
		public String Newsgroup
		{
			get { return _strNewsgroup; }
			set { _strNewsgroup = value; }
		}
		public int StartIndex
		{
			get { return _iStartIndex; }
			set { _iStartIndex = value; }
		}
		public int PageSize
		{
			get { return _iPageSize; }
			set { _iPageSize = value; }
		}
		public int PageNumber
		{
			get { return _iPageNumber; }
			set { _iPageNumber = value; }
		}
		
		/// <summary>
		/// Walks the tree in pre-order, numbering messages from 1 through the shared count, and
		/// fetches only those numbered minCount to maxCount. Example for page 2 at size 20: min is
		/// 21 and max is 40, so messages 1 to 20 are only counted, 21 to 40 issue ARTICLE, and the
		/// 41st call raises count to 41 and unwinds every loop. It must run after GROUP has
		/// selected the newsgroup. An article that comes back null is skipped, so a page can hold
		/// fewer entries.
		/// </summary>
		private void LoadArticle(IDictionary<int, NewsArticle> articles, OverviewTree messages, ref int count, int minCount, int maxCount)
		{
			count++;
			if (count > maxCount)
				return;
			
			if (count >= minCount) {
				BrariZoSession.Current.CurrentCommand = new CommandData("ARTICLE " + messages.Message.Index);
				CoreService.Current.ProcessCommand(BrariZoSession.Current);
				NewsArticle article = BrariZoSession.Current.CurrentResponse.RetrievedArticle;
				if (article != null)
					articles[messages.Message.Index] = article;
			}
			
			// At the last wanted message, returns before descending so its replies are not
			// counted.
			if (count == maxCount)
				return;
			
            foreach(OverviewTree child in messages.Replies)
			{
				LoadArticle(articles, child, ref count, minCount, maxCount);
				if (count > maxCount)
					break;
			}
		}

        [TemplateContainer(typeof(MessageContainer))]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ITemplate FirstMessageTemplate
		{
			get { return _oFirstMessageTemplate; }
			set { _oFirstMessageTemplate = value; }
		}
        [TemplateContainer(typeof(MessageContainer))]
		[PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate ReplyTemplate
		{
			get { return _oReplyTemplate; }
			set { _oReplyTemplate = value; }
		}

		protected override void OnDataBinding(EventArgs e)
        {
            // Child controls must exist before binding, so the binding expressions inside the
            // templates have controls to evaluate.
            EnsureChildControls();
            base.OnDataBinding(e);
        }
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
			// Without a first-message template nothing is built, not even the pager.
			if (FirstMessageTemplate == null)
				return;

			Newsgroup ng = VirtualServer.Current.Newsgroups[Newsgroup];
			OverviewTree threads = ng.GetThreadStructure(StartIndex);
			IDictionary<int, NewsArticle> messages;

			int count = 0;
			int iStartMessage = _iPageSize * (_iPageNumber - 1) + 1, iEndMessage = _iPageSize * _iPageNumber;
			// CurrentCommand and CurrentResponse live on the shared session, so the GROUP and
			// ARTICLE round trips are locked together and other code locking the session cannot
			// interleave.
			lock (BrariZoSession.Current) {
				BrariZoSession.Current.CurrentCommand = new CommandData("GROUP " + Newsgroup);
				CoreService.Current.ProcessCommand(BrariZoSession.Current);
				messages = new Dictionary<int, NewsArticle>();
				LoadArticle(messages, threads, ref count, iStartMessage, iEndMessage);
			}

			List<int> keys = new List<int>(messages.Keys);
			// Messages are shown in article-index order, not thread-tree order.
			keys.Sort();
			bool first = true;

			foreach (int i in keys) {
				NewsArticle article = messages[i];
				MessageContainer cnt = new MessageContainer(article, keys.Count, Newsgroup);
				// ReplyTemplate is optional. Without it, every message uses FirstMessageTemplate.
				ITemplate template = (first ? FirstMessageTemplate : (ReplyTemplate ?? FirstMessageTemplate));
				template.InstantiateIn(cnt);
				this.Controls.Add(cnt);
				first = false;
			}
			
			int iMessages = CountMessages(threads);
			// The count includes the root message, so 45 messages at 20 per page give
			// ceiling(2.25) = 3 pages.
			int iPages = (int) Math.Ceiling((double)iMessages / _iPageSize);

			// The pager is shown unless page 1 is the only page. Its links keep only the page
			// parameter on the current path.
			if (_iPageNumber > 1 || _iPageNumber < iPages)
			{
				this.Controls.Add(new LiteralControl(String.Format("<p style=\"text-align: right\">Page {0} of {1} ", _iPageNumber, iPages)));
				if (_iPageNumber > 1)
					this.Controls.Add(new LiteralControl(String.Format("<a href=\"{0}?page={1}\">&lt; Prev</a>", Page.Request.Url.AbsolutePath, _iPageNumber-1)));
				if (_iPageNumber > 1 && _iPageNumber < iPages)
					this.Controls.Add(new LiteralControl("&nbsp;"));
				if (_iPageNumber < iPages)
					this.Controls.Add(new LiteralControl(String.Format("<a href=\"{0}?page={1}\">Next &gt;</a>", Page.Request.Url.AbsolutePath, _iPageNumber+1)));
				this.Controls.Add(new LiteralControl("</p>"));
			}
		}

		/// <summary>
		/// Counts this node plus all its descendants, recursively.
		/// </summary>
		private int CountMessages(OverviewTree messages)
		{
			int iCount = 1;
			foreach (OverviewTree child in messages.Replies) {
				iCount += CountMessages(child);
			}
			return iCount;
		}

		/// <summary>
		/// Acts as a naming container so control IDs inside each instantiated template are unique
		/// per message. Templates reach Article, Count (the number of messages on this page) and
		/// Newsgroup through it.
		/// </summary>
		public class MessageContainer : WebControl, INamingContainer
		{
			private NewsArticle _oArticle;
			private int _iCount;
			private String _strNewsgroup;

			internal MessageContainer(NewsArticle article, int count, String newsgroup)
			{
				_oArticle = article;
				_iCount = count;
				_strNewsgroup = newsgroup;
			}
			
			public NewsArticle Article { get { return _oArticle; } }
			public int Count { get { return _iCount; } }
			public String Newsgroup { get { return _strNewsgroup; } }
		}
    }
}
