/*
 * Serves newsgroup articles over SOAP: overview ranges, thread lists, replies, single articles,
 * attachment bytes and searches. Most operations come in pairs. A name-taking overload looks the
 * newsgroup up in CoreService.Current.NewsgroupCache and delegates to an overload that takes the
 * resolved Newsgroup, which other services such as ModerationService call directly. The
 * list-returning helpers build an IList, and each [WebMethod] wrapper copies it into an array for
 * the response. Lookups by message ID go through VirtualServer.Current rather than through a
 * newsgroup.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using LANNEVEL.BrariZo.Common;
using Microsoft.Web.Services3;
using LANNEVEL.BrariZo.Moderation;
using LANNEVEL.BrariZo.Web;
using ThreadOverview = LANNEVEL.BrariZo.Web.ThreadOverview;

[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[WebService(Namespace = "http://www.newsserver.example/brarizo/webservices/server")]
[Policy("ServicePolicy")]
public class ArticlesService : System.Web.Services.WebService {
    public ArticlesService() {
    }

    public IList<ArticleOverview> GetOverviewList(string newsgroup, int min, int max) {
        return GetOverviewList(CoreService.Current.NewsgroupCache[newsgroup], min, max);
    }
    public IList<ArticleOverview> GetOverviewList(LANNEVEL.BrariZo.Common.Newsgroup newsgroup, int min, int max) {
        List<ArticleOverview> result = new List<ArticleOverview>();
        // Storage and overview handles are disposed when these blocks end, so the loop copies
        // every entry into result first; the returned list does not depend on the storage still
        // being open.
        using(INewsgroupStorage data = newsgroup.Storage.Open(newsgroup)) {
            using(IOverviewStorage storage = data.OpenOverview()) {
                foreach(Overview ov in storage.GetOverview(min, max)) {
                    result.Add(new ArticleOverview(ov, newsgroup));
                }
            }
        }
        return result;
    }
    [WebMethod]
    public ArticleOverview[] GetOverview(string newsgroup, int min, int max) {
        IList<ArticleOverview> result = GetOverviewList(newsgroup, min, max);
        // The list is copied into an array sized to match. An empty list gives a zero-length
        // array, not null.
        ArticleOverview[] array = new ArticleOverview[result.Count];
        result.CopyTo(array, 0);
        return array;
    }

    public IList<ThreadOverview> GetThreadOverviewList(string newsgroup, ThreadSortOrder order) {
        return GetThreadOverviewList(CoreService.Current.NewsgroupCache[newsgroup], order);
    }
    public IList<ThreadOverview> GetThreadOverviewList(LANNEVEL.BrariZo.Common.Newsgroup newsgroup, ThreadSortOrder order) {
        List<ThreadOverview> result = new List<ThreadOverview>();
        using(INewsgroupStorage data = newsgroup.Storage.Open(newsgroup)) {
            using(IOverviewStorage storage = data.OpenOverview()) {
                // Threading is optional. When the overview storage does not implement
                // IThreadedOverviewStorage, an empty list comes back rather than an error.
                IThreadedOverviewStorage tstorage = storage as IThreadedOverviewStorage;
                if(tstorage != null) {
                    foreach(LANNEVEL.BrariZo.Common.ThreadOverview ov in tstorage.GetThreads(order)) {
                        result.Add(new ThreadOverview(ov, newsgroup));
                    }
                }
            }
        }
        return result;
    }
    [WebMethod]
    public ThreadOverview[] GetThreadOverview(string newsgroup, ThreadSortOrder order) {
        IList<ThreadOverview> result = GetThreadOverviewList(newsgroup, order);
        ThreadOverview[] array = new ThreadOverview[result.Count];
        result.CopyTo(array, 0);
        return array;
    }

    public IList<ArticleOverview> GetReplyList(string newsgroup, int index) {
        return GetReplyList(CoreService.Current.NewsgroupCache[newsgroup], index);
    }
    public IList<ArticleOverview> GetReplyList(LANNEVEL.BrariZo.Common.Newsgroup newsgroup, int index) {
        List<ArticleOverview> result = new List<ArticleOverview>();
        using(INewsgroupStorage data = newsgroup.Storage.Open(newsgroup)) {
            using(IOverviewStorage storage = data.OpenOverview()) {
                // Same fallback as GetThreadOverviewList: without threaded storage, no replies are
                // listed and the list is empty.
                IThreadedOverviewStorage tstorage = storage as IThreadedOverviewStorage;
                if(tstorage != null) {
                    foreach(LANNEVEL.BrariZo.Common.Overview ov in tstorage.GetReplies(index)) {
                        result.Add(new ArticleOverview(ov, newsgroup));
                    }
                }
            }
        }
        return result;
    }
    [WebMethod]
    public ArticleOverview[] GetReplies(string newsgroup, int index) {
        IList<ArticleOverview> result = GetReplyList(newsgroup, index);
        ArticleOverview[] array = new ArticleOverview[result.Count];
        result.CopyTo(array, 0);
        return array;
    }

    [WebMethod]
    public Article GetArticleByIndex(string newsgroup, int index) {
        return GetArticleByIndex(CoreService.Current.NewsgroupCache[newsgroup], index);
    }
    public Article GetArticleByIndex(LANNEVEL.BrariZo.Common.Newsgroup newsgroup, int index) {
        // When the indexer gives null for this index, the caller receives null rather than an
        // Article.
        NewsArticle article = newsgroup.Articles[index];
        return article == null ? null : new Article(article);
    }

    [WebMethod]
    public byte[] GetAttachmentContentByIndex(string newsgroup, int index, Attachment attachment) {
        return GetAttachmentContentByIndex(CoreService.Current.NewsgroupCache[newsgroup], index, attachment);
    }
    public byte[] GetAttachmentContentByIndex(LANNEVEL.BrariZo.Common.Newsgroup newsgroup, int index, Attachment attachment) {
        NewsArticle article = newsgroup.Articles[index];
        // A missing article yields null before any attachment matching is attempted.
        return article == null ? null : GetAttachmentContent(article, attachment);
    }

    [WebMethod]
    public Article GetArticleByID(string messageid) {
        // Message IDs are resolved server-wide through VirtualServer.Current, so no newsgroup name
        // is needed; an unknown ID returns null.
        NewsArticle article = VirtualServer.Current.Articles[messageid];
        if(article == null) {
            return null;
        }
        else {
            return new Article(article);
        }
    }

    [WebMethod]
    public byte[] GetAttachmentContentByID(string messageid, Attachment attachment) {
        NewsArticle article = VirtualServer.Current.Articles[messageid];
        if(article == null) {
            return null;
        }
        return GetAttachmentContent(article, attachment);
    }

    private byte[] GetAttachmentContent(NewsArticle article, Attachment attachment) {
        // If the request carries a non-empty Identifier, only identifiers are compared and
        // Filename is ignored; otherwise Filename is compared with each attachment's FileName. The
        // first match wins, and null is returned when none matches. Example: Identifier "" and
        // Filename "a.txt" return the data of the first attachment named exactly "a.txt".
        foreach(ClientNewsArticleAttachment attch in article.ClientArticle.Attachments) {
            if(!string.IsNullOrEmpty(attachment.Identifier) && attachment.Identifier == attch.Identifier) {
                return attch.Data;
            }
            else if(string.IsNullOrEmpty(attachment.Identifier) && attachment.Filename == attch.FileName) {
                return attch.Data;
            }
        }
        return null;
    }

    public IList<ArticleSearchResult> FindArticlesList(string messageid, string newsgroups, string from, string subject, DateTime minDate, DateTime maxDate, string body) {
        List<ArticleSearchResult> result = new List<ArticleSearchResult>();
        // Each non-empty argument narrows the query. Arguments left null or empty add no filter.
        SearchQuery query = CoreService.Current.SearchEngine.CreateQuery(VirtualServer.Current);
        if(!string.IsNullOrEmpty(newsgroups)) {
            query.SearchNewsgroups(newsgroups);
        }
        if(!string.IsNullOrEmpty(messageid)) {
            query.SearchMessageID(messageid);
        }
        if(!string.IsNullOrEmpty(from)) {
            query.SearchAuthor(from);
        }
        if(!string.IsNullOrEmpty(subject)) {
            query.SearchSubject(subject);
        }
        // DateTime.MinValue marks an unset bound. With only minDate set, maxDate becomes
        // DateTime.MaxValue, giving an open-ended range. With only maxDate set, minDate stays
        // MinValue, so the range starts at the earliest date. With neither set, no date filter is
        // added.
        if(minDate != DateTime.MinValue || maxDate != DateTime.MinValue) {
            if(maxDate == DateTime.MinValue) {
                maxDate = DateTime.MaxValue;
            }
            query.SearchDate(minDate, maxDate);
        }
        if(!string.IsNullOrEmpty(body)) {
            query.SearchBody(body);
        }

        // When the query reports itself invalid, FindMatches is not run and the list stays empty.
        if(query.Valid) {
            foreach(LANNEVEL.BrariZo.Common.SearchResult r in query.FindMatches()) {
                result.Add(new ArticleSearchResult(r));
            }
        }

        return result;
    }
    [WebMethod]
    public ArticleSearchResult[] FindArticles(string messageid, string newsgroups, string from, string subject, DateTime minDate, DateTime maxDate, string body) {
        IList<ArticleSearchResult> result = FindArticlesList(messageid, newsgroups, from, subject, minDate, maxDate, body);
        ArticleSearchResult[] array = new ArticleSearchResult[result.Count];
        result.CopyTo(array, 0);
        return array;
    }
}
