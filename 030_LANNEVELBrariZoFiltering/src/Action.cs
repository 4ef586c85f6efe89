/*
 * Base for filter actions, which act on a connection and serialize as SerializedAction.
 */
namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using LANNEVEL.BrariZo.Common;

	public abstract class Action : FilterItem
	{
		public abstract void Execute(ConnectionData connection);

		public override SerializedItem Serialize()
		{
			return new SerializedAction(this);
		}
	}
}
