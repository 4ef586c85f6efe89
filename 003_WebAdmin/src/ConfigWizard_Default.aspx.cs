/*
 * Runs a first-run setup wizard that creates one virtual server with its storage, mail, access
 * control, NNTP and web settings. Page_Load fills the controls with defaults on the first request,
 * and the Next handler may pick an IP address from the server name. The Finish handler then writes
 * each module's settings through CoreService.Current in a fixed order, creates the newsgroups and
 * starts the server. The two port validators check each chosen port by trying a TCP connection to
 * it.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.NNTP;
using LANNEVEL.BrariZo.Storage;
using LANNEVEL.BrariZo.Web;

public partial class ConfigWizard_Default : System.Web.UI.Page
{
    /// <summary>
    /// Defaults are filled in only on the first request; on postbacks the controls keep what the
    /// user entered, and running this again would add the IP list items a second time.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            TradIndexSettings indexSettings = (TradIndexSettings)CoreService.Current.GetModuleSettings(typeof(TradIndex));
            
            MessageStorageDirectoryBrowser.Path = indexSettings.RootDirectory;
            SettingsStorageDirectoryBrowser.Path = System.IO.Path.Combine(Modules.InstallPath, "Settings");
            // The default sender is "usenet@" plus the machine's host name, e.g. "usenet@news1" on
            // a host named news1.
            EmailAddressTextBox.Text = "usenet@" + Dns.GetHostName();

            // Add current IP addresses
            IPAddressDropDownList.Items.Add(new ListItem("(All Addresses)", "0.0.0.0"));

            bool containsLoopback = false;
            string ipAddress;
            // Lists every unicast address of every interface, IPv6 included, in enumeration order;
            // duplicates across interfaces are not filtered out. These items use the address text
            // as both their text and their value.
            foreach (NetworkInterface net in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation info in net.GetIPProperties().UnicastAddresses)
                {
                    ipAddress = info.Address.ToString();
                    IPAddressDropDownList.Items.Add(ipAddress);
                    if (ipAddress == IPAddress.Loopback.ToString())
                    {
                        containsLoopback = true;
                    }
                }
            }
            
            if (!containsLoopback)
            {
                IPAddressDropDownList.Items.Add(IPAddress.Loopback.ToString());
            }

            // Add valid newsgroup types
            foreach (NewsgroupType type in Enum.GetValues(typeof(NewsgroupType)))
            {
                // Group and Moderated are left out of the grid's Type choices; every other
                // NewsgroupType value is offered, and new rows default to Usenet.
                if (type != NewsgroupType.Group && type != NewsgroupType.Moderated)
                {
                    NewsgroupsUltraWebGrid.Columns.FromKey("Type").ValueList.ValueListItems.Add(type);
                }
            }
            NewsgroupsUltraWebGrid.Columns.FromKey("Type").DefaultValue = NewsgroupType.Usenet;
        }
    }

    protected void Wizard_NextButtonClick(object sender, WizardNavigationEventArgs e)
    {
        // Only leaving the first step does anything here.
        if (e.CurrentStepIndex == 0)
        {
            // Try to auto-select IP address from server name
            if (IPAddressDropDownList.SelectedIndex == 0)
            {
                // Runs only while "(All Addresses)" at index 0 is still selected; the first
                // address DNS returns for the typed name is selected. Any exception, such as an
                // unresolvable name or a failed selection, is swallowed and the selection stays at
                // all addresses.
                try
                {
                    IPAddress[] addresses = Dns.GetHostAddresses(ServerNameTextBox.Text);
                    if (addresses != null && addresses.Length > 0)
                    {
                        IPAddressDropDownList.SelectedValue = addresses[0].ToString();
                    }
                }
                catch { }
            }
        }
    }
    
    protected void Wizard_FinishButtonClick(object sender, WizardNavigationEventArgs e)
    {
        // Locking on the page type serializes Finish requests in this process, so two submissions
        // cannot both pass the check below and each create a server.
        lock(this.GetType())
        {
            bool restart = false;
            foreach (LANNEVEL.BrariZo.Common.VirtualServer server in CoreService.Current.VirtualServerCache)
            {
                if (server != CoreService.Current.VirtualServerCache.MainServer)
                {
                    restart = true;
                    break;
                }
            }
            // If the cache holds any server besides the main one, Finish returns without writing
            // directories, settings or groups.
            if (restart)
            {
                return;
            }
            
            // The per-server folder is the chosen settings directory plus the server name, e.g.
            // "C:\App\Settings" and "news" give "C:\App\Settings\news"; it becomes the server's
            // virtual path and holds the copied web template.
            string directoryPath = System.IO.Path.Combine(SettingsStorageDirectoryBrowser.Path, ServerNameTextBox.Text);
            // Create Settings directory if it doesn't exist
            if (!System.IO.Directory.Exists(directoryPath))
            {
                System.IO.Directory.CreateDirectory(directoryPath);
            }
            // Create Message Storage directory if it doesn't exist
            if (!System.IO.Directory.Exists(MessageStorageDirectoryBrowser.Path))
            {
                System.IO.Directory.CreateDirectory(MessageStorageDirectoryBrowser.Path);
            }
            // Update the root directory for storing messages.
            TradIndexSettings indexSettings = (TradIndexSettings) CoreService.Current.GetModuleSettings(typeof(TradIndex));
            // Each module's settings are null-checked and saved on their own, so a module with no
            // settings is skipped and the remaining steps still run.
            if (indexSettings != null)
            {
                indexSettings.RootDirectory = MessageStorageDirectoryBrowser.Path;
                CoreService.Current.SaveSettings(typeof(TradIndex));
            }
            // Configure the SMTP server 
            CommonSettings commonSettings = (CommonSettings) CoreService.Current.GetModuleSettings(typeof(CoreCommands));
            if (commonSettings != null)
            {
                commonSettings.SMTPServer = this.SMTPServerTextBox.Text;
                commonSettings.SMTPUsername = this.SMTPUsernameTextBox.Text;
                commonSettings.SMTPPassword = this.SMTPPasswordTextBox.Text;
                commonSettings.SMTPFromAddress = this.EmailAddressTextBox.Text;
                CoreService.Current.SaveSettings(typeof(CoreCommands));
            }

            // Configure Virtual Server
            LANNEVEL.BrariZo.Common.VirtualServer server1 = CoreService.Current.VirtualServerCache.CreateNew();
            // The new server gets the host's standard time zone name and is added to the cache
            // before the cache sets its newsgroups and path; Update then stores it.
            server1.Name = this.ServerNameTextBox.Text;
            server1.TimeZoneName = System.TimeZone.CurrentTimeZone.StandardName;
            CoreService.Current.VirtualServerCache.Add(server1);
            // "*" allows every newsgroup on this server.
            CoreService.Current.VirtualServerCache.SetAllowedNewsgroups(server1, "*");
            CoreService.Current.VirtualServerCache.SetVirtualPath(server1, directoryPath);
            server1.Update();

            // Configure Access Control
            AccessControlSettings accessSettings = (AccessControlSettings)CoreService.Current.GetModuleSettings(typeof(AccessControlModule));
            if (accessSettings != null)
            {
                // Access settings are kept per server; the admin, anonymous user and permissions
                // below go into the new server's settings.
                AccessControlSettings.ServerSetting settings = (AccessControlSettings.ServerSetting)accessSettings[server1];

                // Specify the administrator
                GenericPrincipal admin = settings.CreateGenericPrincipal();
                // Group membership is set up before the account is added to the user database.
                CreateGroup(settings, admin, "Administrators");
                admin.Username = AdminUsernameTextBox.Text;
                admin.SetPassword(AdminPasswordTextBox.Text);
                admin.Enabled = true;
                settings.UserDatabase.Add(admin);

                // The host admin site logs in against the main server's users, where the same
                // administrator joins the host's Administrators group.
                AccessControlSettings.ServerSetting hostSettings = (AccessControlSettings.ServerSetting)accessSettings[CoreService.Current.VirtualServerCache.MainServer];
                // The same username and password are added to the main server's user database and
                // joined to that server's own Administrators group.
                GenericPrincipal hostAdmin = hostSettings.CreateGenericPrincipal();
                CreateGroup(hostSettings, hostAdmin, "Administrators");
                hostAdmin.Username = AdminUsernameTextBox.Text;
                hostAdmin.SetPassword(AdminPasswordTextBox.Text);
                hostAdmin.Enabled = true;
                hostSettings.UserDatabase.Add(hostAdmin);

                // Create anonymous user
                GenericPrincipal anon = settings.CreateGenericPrincipal();
                anon.Enabled = true;
                DefaultGroup publicGroup = CreateGroup(settings, anon, "Public");
                publicGroup.Default = true;
                settings.UserDatabase.Add(anon);

                // Give public users reading and posting permissions
                DefaultPermission publicPermission = settings.CreatePermission();
                publicPermission.Name = "Public groups";
                publicPermission.Read = true;
                publicPermission.Post = true;
                publicPermission.Reply = true;
                // Comma-separated wildmat: match every group, then exclude names ending in ".blog"
                // or containing ".blog."; e.g. "misc.test" matches, while "team.blog" and
                // "team.blog.daily" do not.
                publicPermission.Wildmat = "*,!*.blog,!*.blog.*";
                publicPermission.Roles.Add("Public");
                settings.Permissions.Add(publicPermission);

                // Give public users reading and commenting permissions
                DefaultPermission publicBlogPermission = settings.CreatePermission();
                publicBlogPermission.Name = "Public blogs";
                publicBlogPermission.Read = true;
                // Unlike the public groups permission, Post is not set here, only Read and Reply.
                publicBlogPermission.Reply = true;
                publicBlogPermission.Wildmat = "*.blog,*.blog.*";
                publicBlogPermission.Roles.Add("Public");
                settings.Permissions.Add(publicBlogPermission);

                // Give administraor permissions
                DefaultPermission adminPermission = settings.CreatePermission();
                adminPermission.Name = "Admin access";
                adminPermission.Read = true;
                adminPermission.Post = true;
                adminPermission.Reply = true;
                // Administrators get read, post and reply on every group.
                adminPermission.Wildmat = "*";
                adminPermission.Roles.Add("Administrators");
                settings.Permissions.Add(adminPermission);

                CoreService.Current.SaveSettings(typeof(AccessControlModule));
            }
            
            // Configure NNTP
            NNTPSettings nntpSettings = (NNTPSettings)CoreService.Current.GetModuleSettings(typeof(NNTPModule));
            if (nntpSettings != null)
            {
                ServerEndPoint settings = (ServerEndPoint)nntpSettings[server1];
                // int.Parse throws FormatException on non-numeric text; NNTPPortValidator rejects
                // such text.
                settings.EndPoints.Add(this.IPAddressDropDownList.SelectedValue,
                    int.Parse(this.NNTPPortTextBox.Text), false);
                CoreService.Current.SaveSettings(typeof(NNTPModule));

                if (this.NNTPPortTextBox.Text == "119")
                {
                    this.NewsreaderLink.NavigateUrl = "news://" + this.IPAddressDropDownList.SelectedValue + "/";
                }
                else
                {
                    this.NewsreaderLink.NavigateUrl = "news://" + this.IPAddressDropDownList.SelectedValue 
                        + ":" + this.NNTPPortTextBox.Text + "/";
                }

                this.NewsreaderLink.Text = this.NewsreaderLink.NavigateUrl;
            }
            
            // Configure Web
            WebSettings webSettings = (WebSettings)CoreService.Current.GetModuleSettings(typeof(WebModule));
            if (webSettings != null)
            {
                WebServerSettings settings = (WebServerSettings)webSettings[server1];
                settings.EndPoints.Add(this.IPAddressDropDownList.SelectedValue,
                    int.Parse(this.HTTPPortTextBox.Text), false);

                // The default template is copied recursively into "Web Site" under the server's
                // folder, and TemplatePath is set to a "(root)" path ending in that same folder
                // name.
                string templatePath = System.IO.Path.Combine(
                    System.IO.Path.Combine(Modules.InstallPath, "Web Templates"), "Default");
                string destPath = System.IO.Path.Combine(directoryPath, "Web Site");
                CopyDirectory(templatePath, destPath);
                settings.TemplatePath = @"(root)\Web Site";

                CoreService.Current.SaveSettings(typeof(WebModule));
                // Same rule as the NNTP link: 80 is the standard HTTP port and is left out of the
                // URL.
                if (this.HTTPPortTextBox.Text == "80")
                {
                    this.WebBrowserLink.NavigateUrl = "http://" + this.IPAddressDropDownList.SelectedValue + "/";
                }
                else
                {
                    this.WebBrowserLink.NavigateUrl = "http://" + this.IPAddressDropDownList.SelectedValue 
                        + ":" + this.HTTPPortTextBox.Text + "/";
                }

                this.WebBrowserLink.Text = this.WebBrowserLink.NavigateUrl;
            }
            
            // Create initial newsgroups from the grid
            foreach (UltraGridRow row in NewsgroupsUltraWebGrid.Rows)
            {
                // Each grid row becomes a newsgroup attached to the new server; the cells are cast
                // directly, so Name and FriendlyName must hold strings and Type must hold a
                // NewsgroupType.
                string name = (string)row.Cells.FromKey("Name").Value;
                string friendlyName = (string)row.Cells.FromKey("FriendlyName").Value;
                NewsgroupType type = (NewsgroupType)row.Cells.FromKey("Type").Value;

                LANNEVEL.BrariZo.Common.Newsgroup newsgroup = CoreService.Current.NewsgroupCache.Add(name, friendlyName, GroupStatus.Allowed, friendlyName);
                newsgroup.Type = type;
                server1.Newsgroups.Add(newsgroup);
            }
            // The two control groups go into the newsgroup cache but are not added to
            // server1.Newsgroups.
            CoreService.Current.NewsgroupCache.Add("control", "Newsgroup for storing general control messages -- DO NOT DELETE", GroupStatus.Allowed);
            CoreService.Current.NewsgroupCache.Add("control.cancel", "Newsgroup for storing cancel messages -- DO NOT DELETE", GroupStatus.Allowed);
            
            // The server starts only after every module's settings are saved and its groups are
            // attached.
            server1.Start();
        }
    }

    // Get or create a group and add the specified user to the group
    private DefaultGroup CreateGroup(AccessControlSettings.ServerSetting settings, GenericPrincipal user, string name)
    {
        // Matches by exact, case-sensitive name, and the first match gets the user, so repeated
        // calls with one name on the same settings reuse a single group.
        foreach (DefaultGroup thisGroup in settings.Groups)
        {
            if (thisGroup.Name == name)
            {
                thisGroup.AddMember(user);
                return thisGroup;
            }
        }

        // Create the group and add this user to it
        DefaultGroup group = settings.CreateGroup();
        group.Name = name;
        settings.Groups.Add(group);
        group.AddMember(user);

        return group;
    }

    // Copy all contents of one directory to another
    private void CopyDirectory(string source, string dest)
    {
        // Each destination level is created as the recursion reaches it; existing files are
        // overwritten, and extra files already in the destination are kept.
        if (!System.IO.Directory.Exists(dest))
        {
            System.IO.Directory.CreateDirectory(dest);
        }

        string destination;
        foreach (string thisFile in System.IO.Directory.GetFiles(source))
        {
            destination = System.IO.Path.Combine(dest, System.IO.Path.GetFileName(thisFile));
            // File.Copy with overwrite fails on a read-only destination, so the attribute is
            // cleared to let a later copy replace these files.
            System.IO.File.Copy(thisFile, destination, true);
            // Remove read-only attribute
            System.IO.File.SetAttributes(destination, System.IO.File.GetAttributes(destination)
                & ~System.IO.FileAttributes.ReadOnly);
        }

        foreach (string directory in System.IO.Directory.GetDirectories(source))
        {
            CopyDirectory(directory, System.IO.Path.Combine(dest, System.IO.Path.GetFileName(directory)));
        }
    }

    protected void NNTPPortValidator_ServerValidate(object source, ServerValidateEventArgs args)
    {
        // Validate that port is not in use
        string ipAddress = this.IPAddressDropDownList.SelectedValue;
        int port;
        if (!int.TryParse(this.NNTPPortTextBox.Text, out port))
        {
            args.IsValid = false;
            return;
        }
        
        try
        {
            using (TcpClient tcp = new TcpClient(ipAddress == IPAddress.Any.ToString() ? IPAddress.Loopback.ToString() : ipAddress, port))
            {
                // Can connect to port, so it is in use. This isn't valid
                tcp.Close();
                args.IsValid = false;
            }
        }
        catch
        {
            // Couldn't connect to port, so it MUST not be in use.
            args.IsValid = true;
        }
    }

    /// <summary>
    /// Same connection test as the NNTP validator, applied to the HTTP port box.
    /// </summary>
    protected void HTTPPortValidator_ServerValidate(object source, ServerValidateEventArgs args)
    {
        // Validate that port is not in use
        string ipAddress = this.IPAddressDropDownList.SelectedValue;
        int port;
        if (!int.TryParse(this.HTTPPortTextBox.Text, out port))
        {
            args.IsValid = false;
            return;
        }

        try
        {
            using (TcpClient tcp = new TcpClient(ipAddress == IPAddress.Any.ToString() ? IPAddress.Loopback.ToString() : ipAddress, port))
            {
                // Can connect to port, so it is in use. This isn't valid
                tcp.Close();
                args.IsValid = false;
            }
        }
        catch
        {
            // Couldn't connect to port, so it MUST not be in use.
            args.IsValid = true;
        }
    }
}
