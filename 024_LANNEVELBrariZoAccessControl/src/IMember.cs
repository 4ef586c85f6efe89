using System;

using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.AccessControl {
	/// <summary>
	/// A user or a group that can belong to groups. Membership is stored on the member.
	/// </summary>
	public interface IMember {
		Guid ID { get; }

		/// <summary>
		/// The IDs of the groups this member belongs to directly.
		/// </summary>
		Guid[] MemberOf { get; }

		/// <summary>
		/// The groups this member belongs to directly; DefaultGroup.AddMember and RemoveMember edit
		/// it.
		/// </summary>
		RemoteCollection Groups { get; }

		/// <summary>
		/// Whether this member belongs to the group directly or through other groups.
		/// </summary>
		bool IsMemberOf(DefaultGroup group);
	}
}
