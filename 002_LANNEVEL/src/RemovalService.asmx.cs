/*
 * SOAP web methods that work on the current virtual server's articles and on the removal module's
 * rules. Article methods look up an article by message ID and do nothing if none exists. Rule
 * methods read RemovalSetting through GetSettings, which fetches it from CoreService on every
 * call. They convert rules to and from the RemovalRule class below and call SaveSettings after
 * each change so it is persisted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;

using Microsoft.Web.Services3;

using LANNEVEL.BrariZo.Common;

using LANNEVEL.BrariZo.Removal;

/// <summary>
/// Summary description for RemovalService
/// </summary>
[WebService(Namespace = "http://www.zenbera.example/brarizo/webservices/server")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[Policy("ServicePolicy")]
public class RemovalService : System.Web.Services.WebService
{

	public RemovalService()
	{
	}

	private RemovalSettings.RemovalSetting GetSettings()
	{
		// The module settings are indexed by the current virtual server and cast; a value of any
		// other type makes the cast throw InvalidCastException.
		return (RemovalSettings.RemovalSetting)CoreService.Current.GetModuleSettings(typeof(RemovalModule))[VirtualServer.Current];
	}

	private void SaveSettings()
	{
		CoreService.Current.SaveSettings(typeof(RemovalModule), VirtualServer.Current);
	}

	[WebMethod]
	public void DeleteArticle(string messageid)
	{
		NewsArticle article = VirtualServer.Current.Articles[messageid];
		if (article != null)
		{
			article.Delete();
		}
	}

	[WebMethod]
	public void RemoveArticleFromNewsgroup(string messageid, string newsgroup)
	{
		NewsArticle article = VirtualServer.Current.Articles[messageid];
		if (article != null)
		{
			// UpdateArticle is called after the link change, here and in AddArticleToNewsgroup.
			article.LinkedNewsgroups.RemoveNewsgroup(VirtualServer.Current.Newsgroups[newsgroup]);
            article.LinkedNewsgroups.UpdateArticle();
		}
	}

	[WebMethod]
	public void AddArticleToNewsgroup(string messageid, string newsgroup)
	{
		NewsArticle article = VirtualServer.Current.Articles[messageid];
		if (article != null)
		{
            article.LinkedNewsgroups.AddNewsgroup(VirtualServer.Current.Newsgroups[newsgroup]);
            article.LinkedNewsgroups.UpdateArticle();
		}
	}

	public IList<RemovalRule> GetRuleList()
	{
		List<RemovalRule> list = new List<RemovalRule>();
		foreach (LANNEVEL.BrariZo.Removal.RemovalRule rule in GetSettings().Rules)
		{
			list.Add(new RemovalRule(rule));
		}
		return list;
	}

	[WebMethod]
	public RemovalRule[] GetRules()
	{
		IList<RemovalRule> list = GetRuleList();
		RemovalRule[] result = new RemovalRule[list.Count];
		list.CopyTo(result, 0);
		return result;
	}

	private LANNEVEL.BrariZo.Removal.RemovalRule GetRule(Guid id)
	{
		return GetSettings().Rules[id];
	}

	[WebMethod]
	public RemovalRule GetRuleDetails(Guid id)
	{
		LANNEVEL.BrariZo.Removal.RemovalRule rule = GetRule(id);
		if (rule != null)
		{
			return new RemovalRule(rule);
		}
		throw new ArgumentOutOfRangeException("id", string.Format("Rule {0} does not exist", id));
	}

	[WebMethod]
	public Guid UpdateRule(RemovalRule rule)
	{
		LANNEVEL.BrariZo.Removal.RemovalRule updateRule = null;
		// Guid.Empty marks a new rule: it is created with CreateNew and added to the rule
		// collection only after its fields are set. An existing rule is edited in place, and an
		// unknown ID throws.
		if (rule.ID == Guid.Empty)
		{
			updateRule = GetSettings().Rules.CreateNew();
		}
		else
		{
			updateRule = GetRule(rule.ID);
			if (updateRule == null)
			{
				throw new ArgumentOutOfRangeException("id", string.Format("Rule {0} does not exist", rule.ID));
			}
		}

		updateRule.Enabled = rule.Enabled;
		// The DTO's Wildmat maps to the rule's Newsgroups value, as it does in the RemovalRule
		// constructor.
		updateRule.Newsgroups = rule.Wildmat;
		updateRule.Cancel = rule.Cancel;
		updateRule.Replaces = rule.Replaces;
		updateRule.Supersedes = rule.Supersedes;

		if (rule.ID == Guid.Empty)
		{
			GetSettings().Rules.Add(updateRule);
		}

		SaveSettings();

		// Returning the ID lets a caller learn the ID assigned to a newly created rule.
		return updateRule.ID;
	}

	[WebMethod]
	public void DeleteRule(Guid id)
	{
		LANNEVEL.BrariZo.Removal.RemovalRule rule = GetRule(id);
		if (rule == null)
		{
			throw new ArgumentOutOfRangeException("id", string.Format("Rule {0} does not exist", id));
		}

		// The rule is removed before SaveSettings runs, so the saved settings no longer hold it.
		GetSettings().Rules.Remove(rule);

		SaveSettings();
	}
}

/// <summary>
/// A plain get/set copy of a removal rule. Its parameterless constructor and setters let it be
/// built empty, and UpdateRule treats an ID of Guid.Empty as a new rule.
/// </summary>
public class RemovalRule
{
	private Guid _oID;
	private bool _bEnabled;
	private string _strWildmat;
	private RemovalOption _eCancel;
	private RemovalOption _eReplaces;
	private RemovalOption _eSupersedes;

	public RemovalRule(LANNEVEL.BrariZo.Removal.RemovalRule rule)
	{
		_oID = rule.ID;
		_bEnabled = rule.Enabled;
		_strWildmat = rule.Newsgroups;
		_eCancel = rule.Cancel;
		_eReplaces = rule.Replaces;
		_eSupersedes = rule.Supersedes;
	}

	public RemovalRule()
	{
	}

	public Guid ID
	{
		get { return _oID; }
		set { _oID = value; }
	}

	public bool Enabled
	{
		get { return _bEnabled; }
		set { _bEnabled = value; }
	}

	public string Wildmat
	{
		get { return _strWildmat; }
		set { _strWildmat = value; }
	}

	public RemovalOption Cancel
	{
		get { return _eCancel; }
		set { _eCancel = value; }
	}

	public RemovalOption Replaces
	{
		get { return _eReplaces; }
		set { _eReplaces = value; }
	}

	public RemovalOption Supersedes
	{
		get { return _eSupersedes; }
		set { _eSupersedes = value; }
	}
}
