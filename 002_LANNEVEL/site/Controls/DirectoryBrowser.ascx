<%@ Control Language="C#" Inherits="Controls_DirectoryBrowser" %>
<asp:TextBox ID="pathTextBox" runat="server" Columns="50" />
<img id="dropdownImage" runat="server" src="~/Images/DropDown.png" alt="Choose" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator" runat="server" ControlToValidate="pathTextBox" ErrorMessage="Required" Enabled="false" />
<div id="container" runat="server" style="display:none">
  <iframe id="iframe" runat="server" style="display:none"></iframe>
  <ignav:UltraWebTree ID="heirarchyWebTree" runat="server" OnDemandLoad="heirarchyWebTree_DemandLoad">
    <ClientSideEvents NodeClick="dirbrowse_NodeClick" />
  </ignav:UltraWebTree>
</div>
