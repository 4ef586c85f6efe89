namespace LANNEVEL.BrariZo.AccessControl {
	/// <summary>
	/// The profile of a user that posts and web pages show: the ID stamped into posted articles
	/// as X-BrariZo-UserMetaData, the address, avatar and signature.
	/// </summary>
	public interface IPrincipalMetaData {
		bool EnableMetaData { get; }
		string MetaDataID { get; }
		string EMailAddress { get; }
		string Comments { get; }
		string AvatarUrl { get; }
		string Signature { get; }
	}
}
