using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Upgrade
{
	/// <summary>
	/// BrariZo 5 has no global mailing lists, so the user picks the virtual server that takes over
	/// one BrariZo 4 global mail feed. The first server is selected to begin with, so a server is
	/// always chosen.
	/// </summary>
	public class SelectMailFeedServerForm : Form
	{
		private Label promptLabel;
		private ListBox serverListBox;
		private Button okButton;

		public SelectMailFeedServerForm(XmlElement mailFeed)
		{
			XmlElement name = mailFeed["Name"];

			promptLabel = new Label();
			promptLabel.Location = new Point(12, 9);
			promptLabel.Size = new Size(360, 30);
			promptLabel.Text = "Mailing lists now belong to a virtual server. Select the virtual server for the mailing list " + (name == null ? "" : name.InnerText) + ":";

			serverListBox = new ListBox();
			serverListBox.Location = new Point(12, 45);
			serverListBox.Size = new Size(360, 150);
			serverListBox.DisplayMember = "Name";
			foreach (VirtualServer virtualServer in CoreService.Current.VirtualServerCache)
				serverListBox.Items.Add(virtualServer);
			if (serverListBox.Items.Count > 0)
				serverListBox.SelectedIndex = 0;

			okButton = new Button();
			okButton.Location = new Point(297, 205);
			okButton.Size = new Size(75, 23);
			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;

			AcceptButton = okButton;
			ClientSize = new Size(384, 240);
			Controls.Add(promptLabel);
			Controls.Add(serverListBox);
			Controls.Add(okButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Select Virtual Server";
		}

		public VirtualServer SelectedServer
		{
			get { return (VirtualServer)serverListBox.SelectedItem; }
		}
	}
}
