using System;
using System.Collections.Generic;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Expiry;

/// <summary>
/// Web admin webservice wrapper for <see cref="ExpiryModule"/> services.
/// </summary>
[Microsoft.Web.Services3.Policy("ServicePolicy")]
[System.Web.Services.WebService(Namespace = "http://www.newsserver.example/brarizo/webservices/host")]
[System.Web.Services.WebServiceBinding(ConformsTo = System.Web.Services.WsiProfiles.BasicProfile1_1)]
public class ExpiryService : System.Web.Services.WebService
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ExpiryService"/> class.
	/// </summary>
	public ExpiryService()
	{
	}

	#region Helper methods

	private ExpirySettings GetSettings()
	{
		// Settings come back as a shared module object; changes to it stay in memory until
		// SaveSettings writes them.
		return (ExpirySettings)CoreService.Current.GetModuleSettings(typeof(ExpiryModule));
	}

	private void SaveSettings()
	{
		// Persists every expiry setting for the module, not only the one a caller changed.
		CoreService.Current.SaveSettings(typeof(ExpiryModule));
	}

	#endregion

	#region Web service methods

	/// <summary>
	/// Gets a value indicating whether expiry is automatic.
	/// </summary>
	[System.Web.Services.WebMethod]
	public bool GetAutomatic()
	{
		return GetSettings().Automatic;
	}

	/// <summary>
	/// Updates a value indicating whether expiry is automatic.
	/// </summary>
	/// <param name="automatic">if set to <c>true</c> [automatic].</param>
    [System.Web.Services.WebMethod]
	public void UpdateAutomatic(bool automatic)
	{
		// The change is made on the shared settings object first, then saved; skipping the save
		// leaves it in memory only.
		GetSettings().Automatic = automatic;
		this.SaveSettings();
	}

	/// <summary>
	/// Gets the automatic maintenance period.
	/// </summary>
	[System.Web.Services.WebMethod]
	public int GetPeriod()
	{
		return GetSettings().Period;
	}

	/// <summary>
	/// Updates the automatic maintenance period.
	/// </summary>
	/// <param name="period">The period.</param>
    [System.Web.Services.WebMethod]
    public void UpdatePeriod(int period)
	{
		GetSettings().Period = period;
		SaveSettings();
	}

	/// <summary>
	/// Returns the collection of expiry rules.
	/// </summary>
	public IList<ExpiryRule> GetRuleList()
	{
		// Every rule is copied into a wrapper, so callers never hold the module's own rule
		// objects.
		List<ExpiryRule> coll = new List<ExpiryRule>();

		foreach (LANNEVEL.BrariZo.Expiry.ExpiryRule item in GetSettings().Rules)
		{
			coll.Add(new ExpiryRule(item));
		}

		return coll;
	}

	/// <summary>
	/// Returns the collection of expiry rules.
	/// </summary>
	[System.Web.Services.WebMethod]
	public ExpiryRule[] GetRules()
	{
		IList<ExpiryRule> coll = GetRuleList();

		// SOAP needs an array, so the list is copied into one of exactly the same length; no rules
		// gives an empty array.
		ExpiryRule[] rules = new ExpiryRule[coll.Count];
		coll.CopyTo(rules, 0);

		return rules;
	}

	/// <summary>
	/// Finds the rule with the specified id.
	/// </summary>
	/// <param name="id">The rule id.</param>
	private LANNEVEL.BrariZo.Expiry.ExpiryRule FindRule(Guid id)
	{
		// Lookup by id; GetRuleDetails, UpdateRule and DeleteRule treat a null result as a missing
		// rule.
		return GetSettings().Rules[id];
	}

	/// <summary>
	/// Gets the specified rule
	/// </summary>
	/// <param name="id">The rule id.</param>
	[System.Web.Services.WebMethod]
	public ExpiryRule GetRuleDetails(Guid id)
	{
		LANNEVEL.BrariZo.Expiry.ExpiryRule rule = this.FindRule(id);
		if (rule == null)
		{
			throw new ArgumentOutOfRangeException("id", string.Format("Expiry rule {0} does not exist", id));
		}

		return new ExpiryRule(rule);
	}

	/// <summary>
	/// Creates or Updates the rule.
	/// </summary>
	/// <param name="rule">The rule.</param>
	[System.Web.Services.WebMethod]
	public Guid UpdateRule(ExpiryRule rule)
	{
		// Get an existing rule or create a new one
		LANNEVEL.BrariZo.Expiry.ExpiryRule expBindingRule = null;
		// Guid.Empty marks a new rule; any other id must match an existing rule.
		if (rule.ID == Guid.Empty)
		{
			// The new rule is not in the collection yet; it is added only after its values are
			// set.
			expBindingRule = GetSettings().Rules.CreateNew();
		}
		else
		{
			expBindingRule = this.FindRule(rule.ID);
			if (expBindingRule == null)
			{
				throw new ArgumentOutOfRangeException("id", string.Format("Expiry rule {0} does not exist", rule.ID));
			}
		}

		// Update the rule values
		expBindingRule.Newsgroups = rule.Newsgroups;
		expBindingRule.MaxAge = rule.MaxAge;

		// The check runs again because an existing rule is already in the collection and must not
		// be added twice.
		if (rule.ID == Guid.Empty)
		{
			// Add the new rule to the collection
			GetSettings().Rules.Add(expBindingRule);
		}

		// One save covers the new rule or the edit and any other unsaved changes to the module
		// settings.
		SaveSettings();

		// For a new rule this returns the id made by CreateNew, so the caller can find the rule
		// again.
		return expBindingRule.ID;
	}

	/// <summary>
	/// Deletes the specified rule.
	/// </summary>
	/// <param name="id">The rule id.</param>
	[System.Web.Services.WebMethod]
	public void DeleteRule(Guid id)
	{
		LANNEVEL.BrariZo.Expiry.ExpiryRule rule = this.FindRule(id);
		if (rule == null)
		{
			throw new ArgumentOutOfRangeException("id", string.Format("Expiry rule {0} does not exist", id));
		}

		// The rule is removed from the in-memory collection; the deletion lasts only once
		// SaveSettings has run.
		GetSettings().Rules.Remove(rule);

		SaveSettings();
	}


	/// <summary>
	/// Applies expiry rules immediately
	/// </summary>
	[System.Web.Services.WebMethod]
	public void ExpireNow()
	{
		// Applies the rules now, without saving settings or waiting for the automatic period.
		GetSettings().ExpireNow();
	}

	#endregion
}

/// <summary>
/// A web admin version of the <see cref="ExpiryRule"/> class.
/// </summary>
public class ExpiryRule
{
	#region Private variables

	/// <summary>
	/// Guid.Empty here tells UpdateRule to create a new rule.
	/// </summary>
	private Guid _oID;
	private string _strNewsgroups;
	private int _iMaxAge;

	#endregion

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="ExpiryRule"/> class.
	/// </summary>
	public ExpiryRule()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ExpiryRule"/> class.
	/// </summary>
	/// <param name="rule">The rule.</param>
	public ExpiryRule(LANNEVEL.BrariZo.Expiry.ExpiryRule rule)
	{
		// Copies values only; the wrapper keeps no link to the module's rule object.
		_oID = rule.ID;
		_strNewsgroups = rule.Newsgroups;
		_iMaxAge = rule.MaxAge;
	}
	#endregion

	#region Public properties
	/// <summary>
	/// Gets or sets the ID.
	/// </summary>
	/// <value>The ID.</value>
	public Guid ID
	{
		get { return _oID; }
		set { _oID = value; }
	}

	/// <summary>
	/// Gets or sets the wildmat.
	/// </summary>
	/// <value>The wildmat.</value>
	public string Newsgroups
	{
		get { return _strNewsgroups; }
		set { _strNewsgroups = value; }
	}

	/// <summary>
	/// Gets or sets age of the max.
	/// </summary>
	/// <value>The age of the max.</value>
	public int MaxAge
	{
		get { return _iMaxAge; }
		set { _iMaxAge = value; }
	}
	#endregion
}
