using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class InformationPanel : System.Web.UI.UserControl
{
	#region Public properties

	/// <summary>
	/// Gets or sets the URL of the icon.
	/// </summary>
	/// <value>The image URL.</value>
	public string ImageUrl
	{
		// Forwards to the child controls, so the values are kept in their view state.
		get { return this.InformationImage.ImageUrl; }
		set { this.InformationImage.ImageUrl = value; }
	}

	/// <summary>
	/// Gets or sets the title.
	/// </summary>
	/// <value>The title.</value>
	public string Title
	{
		// Literal text goes out without HTML encoding, so markup in Title or Body is rendered as
		// markup.
		get { return this.TitleLiteral.Text; }
		set { this.TitleLiteral.Text = value; }
	}

	/// <summary>
	/// Gets or sets the body.
	/// </summary>
	/// <value>The body.</value>
	public string Body
	{
		get { return this.BodyLiteral.Text; }
		set { this.BodyLiteral.Text = value; }
	}
	#endregion

}
