/*
 * Typed list of expiry rules; CreateNew returns a rule with default values without adding it to
 * the list.
 */
using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Expiry
{
	public class ExpiryRuleCollection : RemoteCollection<ExpiryRule>
	{		
		public ExpiryRuleCollection() 
		{
		}
				
		new public ExpiryRule this[int index] 
		{
			get {return (ExpiryRule) base[index];}
			set {base[index] = value;}
		}

		public ExpiryRule CreateNew() 
		{
			return new ExpiryRule();
		}
	}
}
