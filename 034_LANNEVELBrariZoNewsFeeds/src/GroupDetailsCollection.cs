using LANNEVEL.Common;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.NewsFeeds
{
	/// <summary>
	/// Container for a list of GroupDetails objects.
	/// </summary>
	public class GroupDetailsCollection : RemoteCollection
	{
		/// <summary>
		/// Creates a new, empty collection.
		/// </summary>
		public GroupDetailsCollection()
		{
		}

		/// <summary>
		/// Gets or sets the GroupDetails object at the specified index.
		/// </summary>
		/// <param name="index">The index of the element in the collection.</param>
		public new GroupDetails this[int index]
		{
			// The cast throws if an item of another type was added through the base collection.
			get { return (GroupDetails) base[index]; }
			set { base[index] = value; }
		}
	}
}
