<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Filtering_AddPlugin" Title="Add a filter plug-in" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Kind <asp:DropDownList ID="TypeDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="TypeDropDownList_SelectedIndexChanged" /></p>
<p>File <uc:DirectoryBrowser ID="FileNameDirectoryBrowser" runat="server" /></p>
<div id="References" runat="server">
<p>Reference <uc:DirectoryBrowser ID="AssemblyReferenceDirectoryBrowser" runat="server" /> <asp:Button ID="AddFileReferenceButton" runat="server" Text="Add" /></p>
<p>Global assembly <asp:DropDownList ID="GACDropDownList" runat="server" DataSourceID="GACDataSource" DataTextField="ShortName" DataValueField="FullName" /> <asp:Button ID="AddGACReferenceButton" runat="server" Text="Add" /></p>
<asp:ObjectDataSource ID="GACDataSource" runat="server" TypeName="PluginsService" SelectMethod="GetGACAssemblyList"></asp:ObjectDataSource>
<asp:ListBox ID="ReferencesListBox" runat="server" Rows="5" />
<input type="hidden" id="ReferencesField" runat="server" />
<script type="text/javascript">
function AddReference(value) {
    var field = document.getElementById("<%= ReferencesField.ClientID %>");
    field.value = field.value == "" ? value : field.value + "\n" + value;
    var list = document.getElementById("<%= ReferencesListBox.ClientID %>");
    list.options[list.options.length] = new Option(value, value);
}
</script>
</div>
<p id="SelectType" runat="server">Choose the type to use:</p>
<igtbl:UltraWebGrid ID="TypeListUltraWebGrid" runat="server">
  <DisplayLayout SelectTypeRowDefault="Single" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="Name" BaseColumnName="Name"><Header Caption="Name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Description" BaseColumnName="Description" AllowUpdate="No"><Header Caption="Description" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<p id="ErrorText" runat="server" visible="false"></p>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
