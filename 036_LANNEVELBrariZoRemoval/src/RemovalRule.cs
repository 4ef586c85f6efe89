/*
 * Describes one removal rule and a typed collection of such rules. A rule holds the newsgroups it
 * covers as a wildmat pattern and whether it is enabled. For each of cancel, replace and supersede
 * it says whether removal is denied, needs a matching key, or is allowed.
 */
using System;

using LANNEVEL.Common.Collections;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Removal {
	/// <summary>
	/// Deny is 0, so a new rule denies all three actions until they are set.
	/// </summary>
	public enum RemovalOption {
		Deny = 0,
		Authenticate = 1,
		Allow = 2
	}

	public class RemovalRule : MarshalByRefObject, IObjectWithIdentity {
		Guid _oID;
		bool _bEnabled;

		string _strNewsgroups;
		Wildmat _oNewsgroups;

		RemovalOption _eCancel;
		RemovalOption _eReplaces;
		RemovalOption _eSupersedes;

		public RemovalRule() {
			ID = Guid.NewGuid();
			Enabled = true;
			Newsgroups = "*";
		}

		public Guid ID {
			get { return _oID; }
			set { _oID = value; }
		}

		public bool Enabled {
			get { return _bEnabled; }
			set { _bEnabled = value; }
		}
		
		public string Newsgroups {
			get { return _strNewsgroups; }
			// The pattern is recompiled on every set, so AppliesTo always uses the current text; a
			// new rule starts with "*".
			set { _strNewsgroups = value; _oNewsgroups = Wildmat.Compile(value); }
		}

		public RemovalOption Cancel {
			get { return _eCancel; }
			set { _eCancel = value; }
		}

		public RemovalOption Replaces {
			get { return _eReplaces; }
			set { _eReplaces = value; }
		}

		public RemovalOption Supersedes {
			get { return _eSupersedes; }
			set { _eSupersedes = value; }
		}

		internal bool AppliesTo(Newsgroup newsgroup) {
			return AppliesTo(newsgroup.Name);
		}

		internal bool AppliesTo(string newsgroup) {
			return _oNewsgroups.Match(newsgroup);
		}
	}

	public class RemovalRuleCollection : RemoteCollection<RemovalRule> {
		public RemovalRuleCollection() {
		}

		public new RemovalRule this[int index] {
			get { return (RemovalRule) base[index]; }
			set { base[index] = value; }
		}

		public RemovalRule CreateNew() {
			return new RemovalRule();
		}
	}
}
