namespace LANNEVEL.BrariZo.Filtering 
{
	using System;
	using LANNEVEL.Common.Collections;
	
	/// <summary>
	/// A collection of Action objects
	/// </summary>
	public class ActionCollection : RemoteCollection<Action>
	{
		public ActionCollection()
		{
		}

		/// <summary>
		/// Gets or sets the Action object at the specified index
		/// </summary>
		/// <value>A <see cref="Action"/> object.</value>
		public Action this[int index] 
		{	
			// The cast lets the indexer return Action directly.
			get { return (Action)base[index]; }
			set { base[index] = value; }
		}
	}
}
