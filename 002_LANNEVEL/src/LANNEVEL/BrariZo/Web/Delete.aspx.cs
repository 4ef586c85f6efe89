/*
 * Code-behind for the article delete page: on first load both date choosers default to today. Each
 * grid row bound to a search result gets a Details link to ViewArticle.aspx for its message ID.
 * Deleting a grid row passes that row's MessageID cell to RemovalService.DeleteArticle.
 */
using System;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.WebSchedule;
using LANNEVEL.BrariZo.Web.UI;
using System.Web;
namespace LANNEVEL.BrariZo.Web {
	public class Delete_Default : System.Web.UI.Page {
		protected System.Web.UI.WebControls.TextBox MessageIDTextBox;
		protected Controls_WildmatEditor WildmatEditor;
		protected System.Web.UI.WebControls.TextBox AuthorTextBox;
		protected System.Web.UI.WebControls.TextBox SubjectTextBox;
		protected WebDateChooser FromWebDateChooser;
		protected WebDateChooser ToWebDateChooser;
		protected System.Web.UI.WebControls.TextBox BodyTextBox;
		protected System.Web.UI.WebControls.Button SearchButton;
		protected UltraWebGrid UltraWebGrid1;
		protected LANNEVEL.BrariZo.Web.UI.ObjectDataSource ObjectDataSource;

		protected void Page_Load(object sender, EventArgs e) {
			//on first load, the date range defaults to today
			if (!Page.IsPostBack) {
				FromWebDateChooser.Value = DateTime.Today;
				ToWebDateChooser.Value = DateTime.Today;
			}
		}
		
		protected void UltraWebGrid1_InitializeRow(object sender, RowEventArgs e) {
			// Rows with no bound data object are left as they are; otherwise e.Data is cast to
			// ArticleSearchResult.
			if (e.Data == null)
				return;

			// Angle brackets are stripped before URL-encoding, so <abc@host> becomes
			// ViewArticle.aspx?id=abc%40host.
			e.Row.Cells.FromKey("Details").TargetURL = "ViewArticle.aspx?id=" + HttpUtility.UrlEncode(((ArticleSearchResult)e.Data).MessageID.Replace("<", "").Replace(">", ""));
			e.Row.Cells.FromKey("Details").Text = "Details";
		}

		protected void UltraWebGrid1_DeleteRow(object sender, RowEventArgs e) {
			// The cell value is cast directly to string, so the grid must supply a MessageID
			// column holding strings.
			string strMessageID = (string)e.Row.Cells.FromKey("MessageID").Value;
			RemovalService objRemovalService = new RemovalService();
			objRemovalService.DeleteArticle(strMessageID);
		}
	}
}
