/*
 * A named filter joins its rules with AND. When all the rules match, the filtering module either
 * rejects the posting with Message or runs each action in turn. Rules and actions live in
 * collections marked XmlIgnore, so they are saved through RuleDetails and ActionDetails. After
 * loading, those properties hold a pending serialized array until LoadRuleDetails or
 * LoadActionDetails turns it into live items. AddRule, AddAction and the Refresh methods return
 * snapshots built through the module settings and leave the filter's own lists untouched.
 */
namespace LANNEVEL.BrariZo.Filtering 
{
	using System;
	using System.Xml.Serialization;
	using System.Text;
	using System.Collections;
	using LANNEVEL.Common.Collections;
	using LANNEVEL.BrariZo.Common;

	public class Filter : System.MarshalByRefObject, IObjectWithIdentity
	{
		private Guid _oID;
		private bool _bEnabled;
		private string _strName;
		private bool _bReject;
		private string _strMessage;
		private RuleCollection _oRules;
		private SerializedRule[] _oSerializedRules;
		private ActionCollection _oActions;
		private SerializedAction[] _oSerializedActions;

		public Filter()
		{
			// Each instance gets a new Guid, and the ID setter lets a stored identity be restored.
			_oID = System.Guid.NewGuid();
			_bEnabled = true;
			_strName = "New Filter";
			_bReject = true;
			_strMessage = "This message is not allowed";
			_oRules = new RuleCollection();
			_oActions = new ActionCollection();
		}
	
		//---------------------------------------------------------------------

		public Guid ID
		{
			get { return _oID; }
			set { _oID = value; }
		}

		//---------------------------------------------------------------------

		public bool Enabled
		{
			get { return _bEnabled; }
			set { _bEnabled = value; }
		}

		//---------------------------------------------------------------------

		public string Name
		{
			get { return _strName; }
			set { _strName = value; }
		}

		//---------------------------------------------------------------------

		public bool Reject
		{
			get { return _bReject; }
			set { _bReject = value; }
		}

		//---------------------------------------------------------------------

		public string Message
		{
			get 
			{ 
				// A filter that does not reject reports an empty message, but the stored text is
				// kept in case Reject is set again.
				if (this.Reject)
				{
					return _strMessage; 
				}
				else
				{
					return string.Empty;
				}
			}
			set { _strMessage = value; }
		}

		#region Rules

		//---------------------------------------------------------------------

		[XmlIgnore()]
		public RuleCollection Rules
		{
			get { return _oRules; }
		}
		
		//---------------------------------------------------------------------

		public SerializedRule[] RuleDetails
		{
			get
			{
				// Once the setter has been used, that array is returned as is until
				// LoadRuleDetails clears it. Otherwise each read builds a fresh snapshot of every
				// live rule.
				if (_oSerializedRules != null)
				{
					return _oSerializedRules;
				}
				else
				{
					ArrayList arr = new ArrayList();
					foreach (Rule rule in this.Rules)
					{
						arr.Add(new SerializedRule(rule));
					}
					return (SerializedRule[])arr.ToArray(typeof(SerializedRule));
				}
			}
			set { _oSerializedRules = value; }
		}

		//---------------------------------------------------------------------

		public void LoadRuleDetails(SerializedRule[] rules)
		{
			// A null array leaves both the live rules and the pending array unchanged.
			if (rules == null)
			{
				return;
			}

			// Existing rules are dropped first, so the array replaces them rather than merging.
			// Entries whose Create returns null after a logged failure are left out.
			this.Rules.Clear();
			foreach (SerializedRule serializedRule in rules)
			{
				Rule rule = (Rule) serializedRule.Create();
				if (rule != null)
				{
					this.Rules.Add(rule);
				}
			}
			// Clearing the pending array makes RuleDetails reflect the live rules from here on.
			_oSerializedRules = null;
		}
		
		//---------------------------------------------------------------------

		public SerializedRule AddRule(string type)
		{
			// The new rule only gets a snapshot taken; it is not added to Rules.
			FilteringSettings oSettings = (FilteringSettings)CoreService.Current.GetModuleSettings(typeof(FilteringModule));
			Rule rule = oSettings.CreateRule(type);
			return new SerializedRule(rule);
		}

		//---------------------------------------------------------------------

		public SerializedRule RefreshRule(SerializedRule rule)
		{
			// Rebuilding from the snapshot gives a new snapshot whose ToString text and attribute
			// arrays match the edited values.
			return new SerializedRule((Rule)rule.Create());
		}
		
		#endregion

		#region Actions

		//---------------------------------------------------------------------

		[XmlIgnore()]
		public ActionCollection Actions
		{
			get { return _oActions; }
		}

		//---------------------------------------------------------------------

		public SerializedAction[] ActionDetails
		{
			get
			{
				if (_oSerializedActions != null)
				{
					return _oSerializedActions;
				}
				else
				{
					ArrayList arr = new ArrayList();
					foreach (Action action in this.Actions)
					{
						arr.Add(new SerializedAction(action));
					}
					return (SerializedAction[])arr.ToArray(typeof(SerializedAction));
				}
			}
			set { _oSerializedActions = value; }
		}

		//---------------------------------------------------------------------

		public void LoadActionDetails(SerializedAction[] actions)
		{
			if (actions == null)
			{
				return;
			}

			// The same replace-then-clear steps as LoadRuleDetails, applied to actions.
			this.Actions.Clear();
			foreach (SerializedAction serializedAction in actions)
			{
				Action action = (Action) serializedAction.Create();
				if (action != null)
				{
					this.Actions.Add(action);
				}
			}
			_oSerializedActions = null;
		}

		//---------------------------------------------------------------------

		public SerializedAction AddAction(string type)
		{
			FilteringSettings oSettings = (FilteringSettings)CoreService.Current.GetModuleSettings(typeof(FilteringModule));
			Action action = oSettings.CreateAction(type);
			
			return new SerializedAction(action);
		}

		//---------------------------------------------------------------------

		public SerializedAction RefreshAction(SerializedAction action)
		{
			return new SerializedAction((Action)action.Create());
		}

		#endregion

		//---------------------------------------------------------------------

		public bool IsMatch(ConnectionData connection)
		{
			// A filter with no rules never matches, so it neither rejects nor runs actions.
			if (this.Rules.Count == 0)
			{
				return false;
			}

			// Checking stops at the first false rule. With rule A true and rule B false the result
			// is false, and any later rules are not asked.
			foreach (Rule rule in this.Rules)
			{
				if (!rule.IsMatch(connection))
				{
					return false;
				}
			}

			return true;
		}

		//---------------------------------------------------------------------

		public override string ToString()
		{
			if (this.Rules.Count == 0)
			{
				return "Accept all messages";
			}

			StringBuilder	strBuilder = new StringBuilder();

			strBuilder.Append("Reject new messages where");

			// bFirstTime is false only before the first rule, so two rules give the header, CRLF,
			// the first rule, " and", CRLF, the second rule, then the message clause.
			bool bFirstTime = false;
			foreach (Rule item in this.Rules)
			{
				if (bFirstTime)
				{
					strBuilder.Append(" and");
				}
				else
				{
					bFirstTime = true;
				}
				strBuilder.Append("\r\n");
				strBuilder.Append(item.ToString());
			}

			strBuilder.AppendFormat(" with the error message '{0}'", this.Message);
			return strBuilder.ToString();
		}
	}
}
