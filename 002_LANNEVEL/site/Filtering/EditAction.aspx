<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Filtering_EditAction" Title="Action" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:ObjectDataSource ID="ObjectDataSource" runat="server" TypeName="FilteringService" SelectMethod="GetActionTypeList"></asp:ObjectDataSource>
<p>Action <asp:DropDownList ID="ActionTypeDropDownList" runat="server" AutoPostBack="true" DataSourceID="ObjectDataSource" DataTextField="Description" DataValueField="Name" OnSelectedIndexChanged="ActionTypeDropDownList_SelectedIndexChanged" /></p>
<asp:PlaceHolder ID="PlaceHolder" runat="server" />
<asp:Button ID="saveButton" runat="server" Text="OK" OnClick="saveButton_Click" />
</asp:Content>
