/*
 * Saves the blacklist shown in the grid as a whole. Each row becomes a Blacklist entry with a
 * network address and a subnet mask, and the full array replaces what UsersService stored. The
 * page then returns to the users overview.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANNEVEL.BrariZo.AccessControl;
using Infragistics.WebUI.UltraWebGrid;

namespace ServerAdmin.Users
{
    public class Blacklist_Page : System.Web.UI.Page
    {
        protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid;
        protected System.Web.UI.WebControls.ObjectDataSource ObjectDataSource;
        protected System.Web.UI.WebControls.Button saveButton;

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void saveButton_Click(object sender, EventArgs e)
        {
            UsersService oService = new UsersService();
            
            System.Collections.Generic.List<Blacklist> oArrayList = new System.Collections.Generic.List<Blacklist>();
            Blacklist oBlacklist;
            foreach (UltraGridRow oRow in UltraWebGrid.Rows)
            {
                oBlacklist = new Blacklist();
                // Both cells are cast to string, so a blank cell leaves null in the entry.
                oBlacklist.NetAddress = (string)oRow.Cells.FromKey("NetAddress").Value;
                oBlacklist.SubnetMask = (string)oRow.Cells.FromKey("SubnetMask").Value;

                oArrayList.Add(oBlacklist);
            }

            // This is a replacement, not a merge: a row deleted in the grid drops out of the
            // stored list, and an empty grid stores an empty array.
            oService.ReplaceBlacklist(oArrayList.ToArray());

            Response.Redirect(ResolveClientUrl("~/Users/Default.aspx"), true);
        }
    }
}
