/*
 * Exposes the current virtual server's moderation setup over SOAP. This covers rules that route
 * articles either to a local queue or to an e-mail moderator, the queued newsgroups and their
 * articles, and approve and reject actions. Settings come from GetSettings for
 * VirtualServer.Current, and rule changes are persisted with SaveSettings. Stored ModerationRule
 * objects are copied into serializable LocalRule or EmailRule objects for callers, and UpdateRule
 * copies them back. Queue reads reuse ArticlesService with the queue's own Newsgroup objects.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Moderation;
using Microsoft.Web.Services3;
using LANNEVEL.Common;
using LANNEVEL.BrariZo.Web;

[WebService(Namespace = "http://www.newsserver.example/brarizo/webservices/server")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[Policy("ServicePolicy")]
public class ModerationService : System.Web.Services.WebService {
    public ModerationService() {
    }

    private ServerModerationSetting GetSettings() {
        // Module settings are indexed by virtual server, so each call fetches this server's entry.
        // The cast throws if that entry is some other type.
        return (ServerModerationSetting) CoreService.Current.GetModuleSettings(typeof(ModerationModule))[VirtualServer.Current];
    }
    private void SaveSettings() {
        CoreService.Current.SaveSettings(typeof(ModerationModule), VirtualServer.Current);
    }

    private Rule CreateRule(ModerationRule rule) {
        // Any rule that is not a LocalModerationRule is cast to EMailModerationRule, so a rule of
        // any other type throws InvalidCastException here.
        LocalModerationRule lmr = rule as LocalModerationRule;
        if(lmr != null) {
            return new LocalRule(lmr);
        }
        else {
            return new EmailRule((EMailModerationRule) rule);
        }
    }

    public IList<Rule> GetRuleList() {
        List<Rule> rules = new List<Rule>();
        foreach(ModerationRule rule in GetSettings().Rules) {
            rules.Add(CreateRule(rule));
        }
        return rules;
    }
    [WebMethod]
    public Rule[] GetRules() {
        IList<Rule> rules = GetRuleList();
        Rule[] array = new Rule[rules.Count];
        rules.CopyTo(array, 0);
        return array;
    }

    private ModerationRule GetRule(Guid id) {
        // Returns whatever the Rules indexer gives for this ID. Callers treat null as a missing
        // rule.
        return GetSettings().Rules[id];
    }
    [WebMethod]
    public Rule GetRuleDetails(Guid id) {
        ModerationRule rule = GetRule(id);
        if(rule != null) {
            return CreateRule(rule);
        }
        else {
            throw new ArgumentOutOfRangeException("id", string.Format("Rule {0} does not exist", id));
        }
    }

    [WebMethod]
    public Guid UpdateRule(Rule rule) {
        ModerationRule result;
        // Guid.Empty means a new rule, and the incoming type chooses which stored rule to create.
        // Any other ID must name an existing rule of the same kind, or ArgumentOutOfRangeException
        // is thrown.
        if(rule.ID == Guid.Empty) {
            //Create rule
            if(rule is LocalRule) {
                result = GetSettings().Rules.CreateLocalModerationRule();
            }
            else if(rule is EmailRule) {
                result = GetSettings().Rules.CreateEMailModerationRule();
            }
            else {
                throw new ArgumentOutOfRangeException("rule", "Rule type '" + rule.GetType().Name + "' is not supported");
            }
        }
        else {
            //Update rule
            result = GetRule(rule.ID);
            if(result == null) {
                throw new ArgumentOutOfRangeException("id", string.Format("Rule {0} does not exist", rule.ID));
            }
            
            //Check types match
            if((rule is LocalRule && !(result is LocalModerationRule)) ||
                (rule is EmailRule && !(result is EMailModerationRule))) {
                throw new ArgumentOutOfRangeException("rule", "Rule type '" + rule.GetType().Name + "' is invalid");
            }
        }

        // Enabled and Newsgroups are overwritten for both kinds of rule, then the kind-specific
        // addresses are set.
        result.Enabled = rule.Enabled;
        result.Newsgroups = rule.Newsgroups;
        if(rule is LocalRule) {
            ((LocalModerationRule) result).EmailFrom = ((LocalRule) rule).NotifyFromAddress;
            ((LocalModerationRule) result).Notify = ((LocalRule) rule).NotifyToAddress;
        }
        else if(rule is EmailRule){ //Always true - type checked above
            ((EMailModerationRule) result).Moderator = ((EmailRule) rule).ModeratorEmail;
        }

        // Only new rules are added to the collection, since existing ones were edited in place.
        // The returned ID tells a caller that sent Guid.Empty which rule was created.
        if(rule.ID == Guid.Empty) {
            GetSettings().Rules.Add(result);
        }
        SaveSettings();
        return result.ID;
    }

    [WebMethod]
    public void DeleteRule(Guid id) {
        ModerationRule result = GetRule(id);
        if(result == null) {
            throw new ArgumentOutOfRangeException("id", string.Format("Rule {0} does not exist", id));
        }
        // A missing ID throws before anything is removed or saved.
        GetSettings().Rules.Remove(result);
        SaveSettings();
    }

    public IList<Newsgroup> GetNewsgroupQueueList() {
        List<Newsgroup> result = new List<Newsgroup>();
        // ToArray gives each newsgroup with the requested fields in Data as an object array, in
        // the order asked for: index 0 is the name and index 1 is the article count. Only
        // newsgroups with at least one queued article are returned.
        foreach(RemoteData data in GetSettings().Queue.Newsgroups.ToArray("Name", "ArticleCount")) {
            string name = (string) ((object[]) data.Data)[0];
            int articleCount = (int) ((object[]) data.Data)[1];
            if(articleCount > 0) {
                result.Add(new Newsgroup((LANNEVEL.BrariZo.Common.Newsgroup) data.Object));
            }
        }
        return result;
    }
    [WebMethod]
    public Newsgroup[] GetNewsgroupQueues() {
        IList<Newsgroup> result = GetNewsgroupQueueList();
        Newsgroup[] array = new Newsgroup[result.Count];
        result.CopyTo(array, 0);
        return array;
    }

    public IList<ArticleOverview> GetModerationQueueList(string newsgroup) {
        // Finds the queue newsgroup by exact, case-sensitive name and lists its articles from
        // FirstMessageID to LastMessageID. An unknown name gives null, not an empty list.
        foreach(RemoteData data in GetSettings().Queue.Newsgroups.ToArray("Name")) {
            if((string) ((object[]) data.Data)[0] == newsgroup) {
                LANNEVEL.BrariZo.Common.Newsgroup ng = (LANNEVEL.BrariZo.Common.Newsgroup) data.Object;
                ArticlesService a = new ArticlesService();
                return a.GetOverviewList(ng, ng.FirstMessageID, ng.LastMessageID);
            }
        }
        return null;
    }
    [WebMethod]
    public ArticleOverview[] GetModerationQueue(string newsgroup) {
        IList<ArticleOverview> result = GetModerationQueueList(newsgroup);
        // Null is passed on as null, so callers can tell an unknown newsgroup from an empty queue.
        if(result == null) {
            return null;
        }
        ArticleOverview[] array = new ArticleOverview[result.Count];
        result.CopyTo(array, 0);
        return array;
    }

    [WebMethod]
    public Article GetModerationQueueDetails(string newsgroup, int index) {
        // Uses the same name lookup as GetModerationQueueList, then resolves index inside the
        // queue newsgroup. Null comes back if either the group or the article is missing.
        foreach(RemoteData data in GetSettings().Queue.Newsgroups.ToArray("Name")) {
            if((string) ((object[]) data.Data)[0] == newsgroup) {
                LANNEVEL.BrariZo.Common.Newsgroup ng = (LANNEVEL.BrariZo.Common.Newsgroup) data.Object;
                ArticlesService a = new ArticlesService();
                return a.GetArticleByIndex(ng, index);
            }
        }
        return null;
    }

    [WebMethod]
    public void Approve(string messageid, Email email) {
        // A null email passes null for all four message fields to the queue.
        GetSettings().Queue.Approve(messageid, (email==null ? null : email.To), (email == null ? null : email.From), (email == null ? null : email.Subject), (email == null ? null : email.Body));
    }
    [WebMethod]
    public void Reject(string messageid, Email email) {
        GetSettings().Queue.Reject(messageid, (email == null ? null : email.To), (email == null ? null : email.From), (email == null ? null : email.Subject), (email == null ? null : email.Body));
    }
}

/// <summary>
/// Optional message details a client sends with approve or reject. Any field may be null.
/// </summary>
public class Email {
    private string _strTo;
    private string _strFrom;
    private string _strSubject;
    private string _strBody;

    public Email() {
    }

    public string To { get { return _strTo; } set { _strTo = value; } }
    public string From { get { return _strFrom; } set { _strFrom = value; } }
    public string Subject { get { return _strSubject; } set { _strSubject = value; } }
    public string Body { get { return _strBody; } set { _strBody = value; } }
}

/// <summary>
/// XmlInclude lets XmlSerializer read and write LocalRule and EmailRule wherever a Rule is
/// declared, such as the UpdateRule parameter and the GetRules result.
/// </summary>
[XmlInclude(typeof(LocalRule))]
[XmlInclude(typeof(EmailRule))]
public abstract class Rule {
    private Guid _oID;
    private bool _bEnabled;
    private string _strNewsgroups;

    public Rule(ModerationRule rule) {
        _oID = rule.ID;
        _bEnabled = rule.Enabled;
        _strNewsgroups = rule.Newsgroups;
    }
    /// <summary>
    /// The parameterless constructors let XmlSerializer build these objects from incoming requests.
    /// </summary>
    public Rule() { }

    public Guid ID { get { return _oID; } set { _oID = value; } }
    public bool Enabled { get { return _bEnabled; } set { _bEnabled = value; } }
    public string Newsgroups { get { return _strNewsgroups; } set { _strNewsgroups = value; } }
}
public class LocalRule : Rule {
    private string _strNotifyToAddress;
    private string _strNotifyFromAddress;

    /// <summary>
    /// Notify becomes NotifyToAddress and EmailFrom becomes NotifyFromAddress. UpdateRule maps them
    /// back the same way.
    /// </summary>
    public LocalRule(LocalModerationRule rule)
        : base(rule) {
        _strNotifyToAddress = rule.Notify;
        _strNotifyFromAddress = rule.EmailFrom;
    }
    public LocalRule() { }

    public string NotifyToAddress { get { return _strNotifyToAddress; } set { _strNotifyToAddress = value; } }
    public string NotifyFromAddress { get { return _strNotifyFromAddress; } set { _strNotifyFromAddress = value; } }
}
public class EmailRule : Rule {
    private string _strModeratorEmail;

    public EmailRule(EMailModerationRule rule)
        : base(rule) {
        _strModeratorEmail = rule.Moderator;
    }
    public EmailRule() { }

    public string ModeratorEmail { get { return _strModeratorEmail; } set { _strModeratorEmail = value; } }
} 
