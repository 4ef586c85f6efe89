/*
 * Base for filter rules that test a connection, get notified after saves, and serialize as
 * SerializedRule.
 */
namespace LANNEVEL.BrariZo.Filtering
{
	using LANNEVEL.BrariZo.Common;

	public abstract class Rule : FilterItem
	{
		public abstract bool IsMatch(ConnectionData connection);

		public abstract void NotifySaved(ConnectionData connection);

		public override SerializedItem Serialize()
		{
			return new SerializedRule(this);
		}
	}
}
