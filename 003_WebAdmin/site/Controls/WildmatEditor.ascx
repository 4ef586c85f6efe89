<%@ Control Language="C#" Inherits="Controls_WildmatEditor" %>
<asp:TextBox ID="wildmatTextBox" runat="server" Columns="50" />
<img id="dropdownImage" runat="server" src="~/Images/DropDown.png" alt="Choose" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator" runat="server" ControlToValidate="wildmatTextBox" ErrorMessage="Required" Enabled="false" />
<div id="container" runat="server">
  <iframe id="iframe" runat="server" style="display:none"></iframe>
  <ignav:UltraWebTree ID="heirarchyWebTree" runat="server" CheckBoxes="true" OnDemandLoad="heirarchyWebTree_DemandLoad">
    <ClientSideEvents NodeChecked="wildmat_heirarchyWebTree_NodeChecked" />
  </ignav:UltraWebTree>
</div>
