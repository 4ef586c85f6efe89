namespace LANNEVEL.Common.Scripting
{
    /// <summary>
    /// The language of a script plug-in. JavaScript is another name for JScript.
    /// </summary>
    public enum Language
    {
        VBScript,
        JScript,
        JavaScript = JScript
    }
}
