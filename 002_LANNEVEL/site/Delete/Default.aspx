<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="LANNEVEL.BrariZo.Web.Delete_Default" Title="Remove articles" ValidateRequest="false" %>
<%@ Register TagPrefix="uc" TagName="WildmatEditor" Src="~/Controls/WildmatEditor.ascx" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Message-ID <asp:TextBox ID="MessageIDTextBox" runat="server" /><br />
Newsgroups <uc:WildmatEditor ID="WildmatEditor" runat="server" /><br />
Author <asp:TextBox ID="AuthorTextBox" runat="server" /><br />
Subject <asp:TextBox ID="SubjectTextBox" runat="server" /><br />
From <igsch:WebDateChooser ID="FromWebDateChooser" runat="server" /> to <igsch:WebDateChooser ID="ToWebDateChooser" runat="server" /><br />
Body <asp:TextBox ID="BodyTextBox" runat="server" /><br />
<asp:Button ID="SearchButton" runat="server" Text="Search" /> <a href="RuleList.aspx">Removal rules</a></p>
<brz:ObjectDataSource ID="ObjectDataSource" runat="server" TypeName="ArticlesService" SelectMethod="FindArticlesList">
  <SelectParameters>
    <asp:ControlParameter Name="messageid" ControlID="MessageIDTextBox" Type="String" />
    <asp:ControlParameter Name="newsgroups" ControlID="WildmatEditor" PropertyName="Wildmat" Type="String" />
    <asp:ControlParameter Name="from" ControlID="AuthorTextBox" Type="String" />
    <asp:ControlParameter Name="subject" ControlID="SubjectTextBox" Type="String" />
    <asp:ControlParameter Name="minDate" ControlID="FromWebDateChooser" PropertyName="Value" Type="DateTime" />
    <asp:ControlParameter Name="maxDate" ControlID="ToWebDateChooser" PropertyName="Value" Type="DateTime" />
    <asp:ControlParameter Name="body" ControlID="BodyTextBox" Type="String" />
  </SelectParameters>
</brz:ObjectDataSource>
<igtbl:UltraWebGrid ID="UltraWebGrid1" runat="server" DataSourceID="ObjectDataSource" OnInitializeRow="UltraWebGrid1_InitializeRow" OnDeleteRow="UltraWebGrid1_DeleteRow">
  <DisplayLayout AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="MessageID" BaseColumnName="MessageID" Hidden="True" />
    <igtbl:UltraGridColumn Key="Subject" BaseColumnName="Subject"><Header Caption="Subject" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Author" BaseColumnName="Author"><Header Caption="Author" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
</asp:Content>
