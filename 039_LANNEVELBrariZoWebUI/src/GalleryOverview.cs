/*
 * Shows the current session newsgroup as a four-column gallery of thread starters. Each entry is a
 * thumbnail image that links to its article, with the subject below it. CreateChildControls reads
 * threads newest-first from the group's overview storage and pairs each starting article with its
 * newsgroup. It then binds that list to a DataList, whose template fills in a hyperlink and a
 * literal during data binding. If the overview storage is not threaded, the gallery binds with no
 * items.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Web.UI
{
	[ToolboxData("<{0}:GalleryOverview runat=server></{0}:GalleryOverview>")]
	public class GalleryOverview : WebControl
	{
		/// <summary>
		/// Pairs an article with its newsgroup, because the URL helpers used by the template need
		/// both.
		/// </summary>
		private class GalleryDataItem
		{
			private Newsgroup _oNewsgroup;
			private NewsArticle _oArticle;
			public GalleryDataItem(Newsgroup newsgroup, NewsArticle article)
			{
				_oNewsgroup = newsgroup;
				_oArticle = article;
			}
			public Newsgroup Newsgroup
			{
				get { return _oNewsgroup; }
			}
			public NewsArticle Article
			{
				get { return _oArticle; }
			}
		}
		public GalleryOverview()
			: base()
		{
		}

		#region Overrides

		protected override void OnDataBinding(EventArgs e)
		{
			// Makes sure the DataList exists before any outside data bind; CreateChildControls
			// also binds it itself.
			EnsureChildControls();
			base.OnDataBinding(e);
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			DataList table = new DataList();
			table.RepeatColumns = 4;
			table.RepeatDirection = RepeatDirection.Horizontal;
			table.RepeatLayout = RepeatLayout.Table;
			table.ItemStyle.VerticalAlign = VerticalAlign.Top;
			// A 25% item width matches the four repeat columns, so one row spans the full table.
			table.ItemStyle.Width = Unit.Percentage(25);
			table.ItemTemplate = new ItemTemplate();

			Controls.Add(table);

			List<GalleryDataItem> data = new List<GalleryDataItem>();

			Newsgroup oNewsgroup = BrariZoSession.CurrentGroup;

			using (INewsgroupStorage groupStorage = CoreService.Current.Storage.Open(oNewsgroup))
			{
				using (IOverviewStorage overviewStorage = groupStorage.OpenOverview())
				{
					// Only threaded overview storage can list threads; any other kind leaves the
					// data list empty.
					IThreadedOverviewStorage threadStorage = overviewStorage as IThreadedOverviewStorage;
					if (threadStorage != null)
					{
						IEnumerable<ThreadOverview> threads = threadStorage.GetThreads(ThreadSortOrder.RecentStartFirst);
						foreach (ThreadOverview thread in threads)
						{
							ThreadOverview threadOverview = thread;
							// The gallery entry is the thread's first message, found by its index
							// in the session group's article collection.
							NewsArticle article = BrariZoSession.CurrentGroup.Articles[threadOverview.StartMessage.Index];
							data.Add(new GalleryDataItem(oNewsgroup, article));
						}
					}
				}
			}

			table.DataSource = data;
			table.ItemDataBound += new DataListItemEventHandler(List_ItemDataBound);
			table.DataBind();
		}
		#endregion

		private void List_ItemDataBound(object sender, DataListItemEventArgs e)
		{
		}

		private class ItemTemplate : ITemplate
		{
			#region ITemplate Members

			/// <summary>
			/// Each DataList item gets a hyperlink for the thumbnail followed by a literal for the
			/// subject, both filled when the item is data-bound.
			/// </summary>
			public void InstantiateIn(Control container)
			{
				HyperLink link = new HyperLink();

				link.DataBinding += new EventHandler(Link_DataBinding);
				LiteralControl literal = new LiteralControl();
				literal.DataBinding += new EventHandler(Literal_DataBinding);

				container.Controls.Add(link);
				container.Controls.Add(literal);
			}
			#endregion

			private void Literal_DataBinding(object sender, EventArgs e)
			{
				// The bound GalleryDataItem is read from the enclosing DataListItem, which is the
				// control's naming container.
				DataListItem item = (DataListItem)((Control)sender).NamingContainer;
				GalleryDataItem dataItem = (GalleryDataItem)item.DataItem;
				((LiteralControl)sender).Text = "<br />" + HttpUtility.HtmlEncode(dataItem.Article.ClientArticle.Subject);
			}

			/// <summary>
			/// Links to the article page and shows its attachment at index 0, with the thumbnail
			/// query flag appended to that attachment URL.
			/// </summary>
			private void Link_DataBinding(object sender, EventArgs e)
			{
				DataListItem item = (DataListItem)((Control)sender).NamingContainer;
				GalleryDataItem dataItem = (GalleryDataItem)item.DataItem;
				((HyperLink)sender).NavigateUrl = UrlHelper.GetArticleLink((Control)sender, dataItem.Article, dataItem.Newsgroup);
				((HyperLink)sender).ImageUrl = UrlHelper.GetAttachmentLink((Control)sender, dataItem.Article, dataItem.Newsgroup, 0) + "?thumbnail=true";
			}
		}
	}

	#region Enums

	/// <summary>
	/// Defines possible grouping types.
	/// </summary>
	public enum NewsgroupGroupingType
	{
		Flat = 0,

		Auto = 1,

		Manual = 2
	}
	#endregion
}
