using System;

namespace LANNEVEL.BrariZo.AccessControl {
	/// <summary>
	/// What a permission grants on the newsgroups its wildmat matches.
	/// </summary>
	/// <remarks>
	/// Only Read, Post, Feed and Reply are saved (as the four flags of DefaultPermission). Select
	/// and Visible are combinations of them, so IsGranted ((flags &amp; permission) != 0) grants
	/// Select to whoever may read, post or reply, and Visible to whoever holds any flag.
	/// </remarks>
	[Flags]
	public enum NewsgroupPermission {
		None=0,
		Read=1,
		Post=2,
		Feed=4,
		Reply=8,
		Select=Read | Post | Reply,
		Visible=Read | Post | Feed | Reply
	}
}
