/*
 * Creates or edits a permission named by the id query value, a Guid. The first load fills the
 * name, wildmat and four flag check boxes, then builds one grid row per available newsgroup
 * permission, checking those the permission already has. Save reloads the same record, overwrites
 * its fields from the form and stores it. It then adds or removes each member listed in
 * membersWebGrid and returns to the permission list. A malformed id sends the browser back to that
 * list.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using Infragistics.WebUI.UltraWebGrid;
using WebAdmin;

public partial class Users_EditPermission : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!Page.IsPostBack)
		{
			Title = "Add Permission";

			// Without an id the page stays in add mode with an empty PermissionDetails.
			string strID = Request["id"];

			UsersService oService = new UsersService();
			PermissionDetails oPermissionDetails = new PermissionDetails();

			if (!string.IsNullOrEmpty(strID))
			{
				try
				{
					// new Guid throws FormatException on a malformed id, which the catch below
					// turns into a redirect.
					Guid oGuid = new Guid(strID);
					oPermissionDetails = oService.GetPermissionDetails(oGuid);

					Title = "Edit Permission";

					permissionNameTextBox.Text = oPermissionDetails.Name;
					wildmatEditor.Wildmat = oPermissionDetails.Wildmat;
					readCheckBox.Checked = oPermissionDetails.Read;
					postCheckBox.Checked = oPermissionDetails.Post;
					replyCheckBox.Checked = oPermissionDetails.Reply;
					feedCheckBox.Checked = oPermissionDetails.Feed;
				}
				catch (FormatException)
				{
					Response.Redirect(ResolveClientUrl("~/Users/PermissionList.aspx"), true);
				}
			}

			// Runs in both modes; in add mode the selected list comes from the fresh
			// PermissionDetails.
			AddCustomPermissionRows(newsgroupPermissionsWebGrid.Rows, oService.GetAvailableNewsgroupPermissions(), oPermissionDetails.NewsgroupPermissions);
		}
	}

	private void AddCustomPermissionRows(RowsCollection rows, string[] available, string[] selected)
	{
		// When nothing is available, one disabled, unchecked "< None >" row is shown;
		// GetSelectedPermissions skips it because its Enabled cell is not editable.
		if (available == null || available.Length == 0)
		{
			AddCustomPermissionRow(rows, false, false, "< None >");
		}
		else
		{
			foreach(string strDescription in available)
			{
				// Array.IndexOf matches exactly, so a stored name must equal an available
				// description character for character to be checked.
				AddCustomPermissionRow(rows, true, (selected != null && Array.IndexOf(selected, strDescription) != -1), strDescription);
			}
		}
	}

	private void AddCustomPermissionRow(RowsCollection rows, bool enabled, bool selected, string description)
	{
		// The Enabled cell carries the checked state and is editable only for real permissions;
		// the Description cell holds the text that save stores back.
		UltraGridRow oRow = new UltraGridRow(enabled);

		UltraGridCell oCell1 = new UltraGridCell();
		oCell1.Key = "Enabled";
		oCell1.Value = selected;
		oCell1.AllowEditing = enabled ? AllowEditing.Yes : AllowEditing.No;
		oRow.Cells.Add(oCell1);

		UltraGridCell oCell2 = new UltraGridCell();
		oCell2.Key = "Description";
		oCell2.Value = description;
		oRow.Cells.Add(oCell2);

		rows.Add(oRow);
	}

	private string[] GetSelectedPermissions(RowsCollection rows)
	{
		List<string> oSelected = new List<string>();

		foreach (UltraGridRow oRow in rows)
		{
			UltraGridCell oEnabled = oRow.Cells.FromKey("Enabled");

			// A row counts only if its Enabled cell is editable and checked, which leaves out the
			// "< None >" placeholder.
			if (oEnabled.AllowEditing == AllowEditing.Yes && Convert.ToBoolean(oEnabled.Value))
			{
				UltraGridCell oDescription = oRow.Cells.FromKey("Description");
				oSelected.Add((string)oDescription.Value);
			}
		}

		return oSelected.ToArray();
	}
	protected void saveButton_Click(object sender, EventArgs e)
	{
		string strID = Request["id"];
		UsersService oService = new UsersService();
		// With an id, the existing record is loaded first so its ID and stored values carry into
		// the update; without one a new record is built.
		PermissionDetails oPermissionDetails = new PermissionDetails();

		if (!string.IsNullOrEmpty(strID))
		{
			try
			{
				Guid oGuid = new Guid(strID);
				oPermissionDetails = oService.GetPermissionDetails(oGuid);
			}
			catch (FormatException)
			{
				Response.Redirect(ResolveClientUrl("~/Users/PermissionList.aspx"), true);
			}
		}
		
		oPermissionDetails.Name = permissionNameTextBox.Text;
		oPermissionDetails.Wildmat = wildmatEditor.Wildmat;
		oPermissionDetails.Read = readCheckBox.Checked;
		oPermissionDetails.Post = postCheckBox.Checked;
		oPermissionDetails.Reply = replyCheckBox.Checked;
		oPermissionDetails.Feed = feedCheckBox.Checked;
		oPermissionDetails.NewsgroupPermissions = GetSelectedPermissions(newsgroupPermissionsWebGrid.Rows);

		// The ID returned by UpdatePermission is used for the member calls, so a newly created
		// permission gets its members under that ID.
		oPermissionDetails.ID = oService.UpdatePermission(oPermissionDetails);
		
		{
			bool bSelected;
			string strDescription;

			foreach (UltraGridRow oGridRow in membersWebGrid.Rows)
			{
				// Checked rows are added as members and unchecked rows are removed.
				bSelected = (bool)oGridRow.Cells.FromKey("Selected").Value;
				strDescription = (string)oGridRow.Cells.FromKey("Description").Value;

				if (bSelected)
				{
					oService.AddPermissionMember(oPermissionDetails.ID, strDescription);
				}
				else
				{
					oService.RemovePermissionMember(oPermissionDetails.ID, strDescription);
				}
			}
		}

		Response.Redirect(ResolveClientUrl("~/Users/PermissionList.aspx"), true);
	}
	protected void membersWebGrid_InitializeRow(object sender, RowEventArgs e)
	{
		// Only data-bound rows on the first render are formatted; on postback rows are left as
		// they are.
		if (e.Data == null || Page.IsPostBack)
		{
			return;
		}

		Member oMember = (Member)e.Data;

		string strImage = "";
		string strLinkStart = "";
		string strLinkEnd = "";

		// Groups link to EditRole and users to EditUser, each only when details with a non-empty
		// ID exist; otherwise just the icon and name are shown.
		if (oMember.Group)
		{
			strImage = "~/Images/UserGroupSmall.png";

			if (oMember.GroupDetails != null && oMember.GroupDetails.ID != Guid.Empty)
			{
				strLinkStart = "EditRole.aspx?id=" + oMember.GroupDetails.ID.ToString();
			}
		}
		else
		{
			strImage = "~/Images/UserSmall.png";

			if (oMember.UserDetails != null && oMember.UserDetails.ID != Guid.Empty)
			{
				strLinkStart = "EditUser.aspx?id=" + oMember.UserDetails.ID.ToString();
			}
		}

		strImage = "<img src=\"" + ResolveClientUrl(strImage) + "\" align=\"absmiddle\"> ";

		if (!string.IsNullOrEmpty(strLinkStart))
		{
			strLinkStart = string.Format("<a href=\"{0}\">", strLinkStart);
			strLinkEnd = "</a>";
		}

		// Only the description is HTML-encoded; for a user with ID g the cell becomes the user
		// icon, then a link to EditUser.aspx?id=g around the encoded name.
		e.Row.Cells.FromKey("Description").Value = strImage + strLinkStart + HttpUtility.HtmlEncode(oMember.Description) + strLinkEnd;
	}
}
