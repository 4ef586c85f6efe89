/*
 * Describes one expiry rule: a wildmat newsgroup pattern and a maximum article age in days,
 * defaulting to every group and 30 days.
 */
using System;
using System.Text.RegularExpressions;

using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Expiry
{
	public class ExpiryRule : MarshalByRefObject, IObjectWithIdentity
	{
		public ExpiryRule()
		{
			ID = Guid.NewGuid();
			Newsgroups = "*";
			MaxAge = 30;
		}

		private Guid _oID;
		public Guid ID 
		{
			get { return _oID; }
			set { _oID = value; }
		}

		private string _strNewsgroups;
		private Wildmat _oNewsgroups;

		public string Newsgroups 
		{
			get { return _strNewsgroups; }
			set 
			{ 
				// Setting the pattern also recompiles the matcher, so both stay in step; AppliesTo
				// uses only the compiled form.
				_strNewsgroups = value; 
				_oNewsgroups = Wildmat.Compile(value); 
			}
		}

		private int _iMaxAge;

		public int MaxAge 
		{
			get { return _iMaxAge; }
			set { _iMaxAge = value; }
		}


		internal bool AppliesTo(Newsgroup newsgroup)
		{
			return AppliesTo(newsgroup.Name);
		}

		internal bool AppliesTo(string newsgroup)
		{
			return _oNewsgroups.Match(newsgroup);
		}
	}
}
