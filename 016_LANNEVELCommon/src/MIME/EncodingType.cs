namespace LANNEVEL.Common.MIME
{
	/// <summary>
	/// The Content-Transfer-Encoding a part's data is written with.
	/// </summary>
	public enum EncodingType
	{
		QuotedPrintable,
		Base64
	}
}
