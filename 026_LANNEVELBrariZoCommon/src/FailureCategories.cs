namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// Summary description for FailureCategories.
	/// </summary>
	public enum FailureCategories
	{
		/// <summary>
		/// Occurs when a system error has occurred
		/// </summary>
		SystemError = 0,

		/// <summary>
		/// Occurs when an error has occurred while pulling a feed from another server
		/// </summary>
		FeedError = 1,

		/// <summary>
		/// Occurs with a server admin error, such as when the server is being started and 
		/// the configuration is wrong
		/// </summary>
		ServerAdmin = 2,

		/// <summary>
		/// Occurs when there was a client error, such as when a download is interrupted
		/// </summary>
		ClientError = 3,

		/// <summary>
		/// Errors of the blogging module, the database and its host
		/// </summary>
		Blog = 4,
		Database = 5,
		Host = 6,

		/// <summary>
		/// Other names of the values above that the modules use
		/// </summary>
		FeedErrors = FeedError,
		General = SystemError,
		Operational = SystemError
	}
}
