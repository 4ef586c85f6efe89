using System;
using System.Collections;

namespace LANNEVEL.Common.MIME
{
	/// <summary>
	/// The body parts of a multipart entity, in order.
	/// </summary>
	public class Parts : IEnumerable
	{
		private ArrayList _oParts = new ArrayList();

		public int Count
		{
			get { return _oParts.Count; }
		}

		public Part this[int index]
		{
			get { return (Part)_oParts[index]; }
		}

		public int Add(Part part)
		{
			return _oParts.Add(part);
		}

		public IEnumerator GetEnumerator()
		{
			return _oParts.GetEnumerator();
		}
	}
}
