namespace LANNEVEL.BrariZo.Filtering
{
	/// <summary>
	/// NNTP filtering
	/// </summary>
	public class NamespaceDoc
	{
	}
}
