/*
 * Loads the search settings into the form on first request, writes every edited value back on
 * Save, then returns to the General page.
 */
using System;
using System.Text;

public partial class General_Search : System.Web.UI.Page 
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!Page.IsPostBack)
		{
			SearchService searchService = new SearchService();

			EnabledCheckBox.Checked = searchService.GetSearchEnabled();
			AutoCompactIntervalTextBox.Text = searchService.GetAutoCompactInterval().ToString();
			MaxResultsTextBox.Text = searchService.GetMaxResults().ToString();

			StringBuilder commonWords = new StringBuilder();

			// Common words are shown one per line, the layout the Save split expects.
			foreach (string commonWord in searchService.GetCommonWords())
			{
				commonWords.AppendLine(commonWord);
			}

			CommonWordsTextBox.Text = commonWords.ToString();
		}
	}

	protected void SaveButton_Click(object sender, EventArgs e)
	{
		SearchService searchService = new SearchService();

		searchService.UpdateSearchEnabled(EnabledCheckBox.Checked);
		searchService.UpdateAutoCompactInterval(int.Parse(AutoCompactIntervalTextBox.Text));
		searchService.UpdateMaxResults(int.Parse(MaxResultsTextBox.Text));
		// Splitting on both CR and LF with empty entries removed turns "a\r\nb\r\n\r\n" into ["a",
		// "b"], so blank lines and Windows line endings never produce empty words.
		searchService.UpdateCommonWords(CommonWordsTextBox.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));

		// Take the user back to the main page
		Response.Redirect(ResolveClientUrl(@"~/General/Default.aspx"), true);
	}
}
