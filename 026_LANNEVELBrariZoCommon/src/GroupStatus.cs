namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// Represents what group status a newsgroup has
	/// </summary>
	public enum GroupStatus
	{
		/// <summary>
		/// Active newsgroup (anybody can post)
		/// </summary>
		Active = 'y',

		/// <summary>
		/// Moderated newsgroup (only moderators can post)
		/// </summary>
		Moderated = 'm',

		/// <summary>
		/// The newsgroup will be deleted during the next expiry cycle if there
		/// are no outstanding articles in the group.
		/// </summary>
		Archived = 'n',

		/// <summary>
		/// The status read from storage could not be understood
		/// </summary>
		Unknown = '?',

		/// <summary>
		/// Another name of Active that the wizard and the news feeds use
		/// </summary>
		Allowed = Active
	}
}
