<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Filtering_EditRule" Title="Rule" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:ObjectDataSource ID="RuleTypeDataSource" runat="server" TypeName="FilteringService" SelectMethod="GetRuleTypeList"></asp:ObjectDataSource>
<p>Rule <asp:DropDownList ID="RuleTypeDropDownList" runat="server" AutoPostBack="true" DataSourceID="RuleTypeDataSource" DataTextField="Description" DataValueField="Name" OnSelectedIndexChanged="RuleTypeDropDownList_SelectedIndexChanged" /></p>
<asp:PlaceHolder ID="PlaceHolder" runat="server" />
<asp:Button ID="saveButton" runat="server" Text="OK" OnClick="saveButton_Click" />
</asp:Content>
