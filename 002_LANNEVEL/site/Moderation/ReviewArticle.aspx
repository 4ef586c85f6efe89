<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Moderation_ReviewArticle" Title="Review article" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Subject: <asp:Literal ID="SubjectLiteral" runat="server" /><br />
From: <asp:Literal ID="AuthorLiteral" runat="server" /><br />
Newsgroups: <asp:Literal ID="NewsgroupsLiteral" runat="server" /></p>
<brz:ArticleDisplay ID="ArticleDisplay" runat="server" />
<p><asp:CheckBox ID="SendEmailCheckBox" runat="server" Text="Send a mail to the author" /><br />
To <asp:TextBox ID="EmailToTextBox" runat="server" /><br />
Subject <asp:TextBox ID="EmailSubjectTextBox" runat="server" Columns="60" /><br />
<asp:TextBox ID="EmailBodyTextBox" runat="server" TextMode="MultiLine" Rows="6" Columns="60" /></p>
<asp:Button ID="ApproveButton" runat="server" Text="Approve" OnClick="ApproveButton_Click" />
<asp:Button ID="RejectButton" runat="server" Text="Reject" OnClick="RejectButton_Click" />
</asp:Content>
