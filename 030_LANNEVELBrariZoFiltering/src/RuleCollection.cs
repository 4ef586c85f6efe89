using LANNEVEL.Common;
using System.Xml.Serialization;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Filtering
{
	/// <summary>
	/// Contains a list of <see cref="Rule"/> instances.
	/// </summary>
	public class RuleCollection : RemoteCollection<Rule>
	{
		/// <summary>
		/// Constructs a new <see cref="RuleCollection"/> instance.
		/// </summary>
		public RuleCollection()
		{
		}

		/// <summary>
		/// Gets or sets the <see cref="Rule"/> at the specified index.
		/// </summary>
		/// <remarks>
		/// This property provides the ability to access a specific instance in the collection by using 
		/// the following syntax: <c>myCollection[index]</c>.
		/// </remarks>
		/// <param name="index">The index.</param>
		/// <returns><see cref="Rule"/>.</returns>
		public new Rule this[int index]
		{
			// The cast narrows the base indexer's result so callers get a Rule without casting.
			get { return (Rule)base[index]; }
			set { base[index] = value; }
		}
	}
}
