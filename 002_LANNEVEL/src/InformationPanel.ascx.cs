using System;
using System.Web.UI;

[Themeable(true)]
public partial class InformationPanel : System.Web.UI.UserControl
{
    /// <summary>
    /// Implement the Page Load event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, System.EventArgs e)
    {
    }

    /// <summary>
    /// The Image property to display
    /// </summary>
    [Themeable(true)]
    [UrlProperty()]
    public string ImageUrl
    {
        // Passes straight through to the child image control, so it is only usable once the child
        // controls exist.
        get { return InformationImage.ImageUrl; }
        set { InformationImage.ImageUrl = value; }
    }

    /// <summary>
    /// The Title property to display
    /// </summary>
    public string Title
    {
        // Title and Body set literal text as given, so callers must encode any untrusted content.
        get { return TitleLiteral.Text; }
        set { TitleLiteral.Text = value; }
    }

    /// <summary>
    /// The Body property to display
    /// </summary>
    public string Body
    {
        get { return BodyLiteral.Text; }
        set { BodyLiteral.Text = value; }
    }
}
