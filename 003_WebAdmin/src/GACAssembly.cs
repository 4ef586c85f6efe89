/// <summary>
/// Holds one global assembly cache entry for the service reply: a short name and the full display
/// name.
/// </summary>
public class GACAssembly
{
    private string _strShortName;
    private string _strFullName;

    public GACAssembly()
    {
    }

    public string ShortName
    {
        get { return _strShortName; }
        set { _strShortName = value; }
    }

    public string FullName
    {
        get { return _strFullName; }
        set { _strFullName = value; }
    }
}
