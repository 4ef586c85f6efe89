<%@ Control Language="C#" Inherits="InformationPanel" %>
<div><asp:Image ID="InformationImage" runat="server" /> <b><asp:Literal ID="TitleLiteral" runat="server" /></b><br /><asp:Literal ID="BodyLiteral" runat="server" /></div>
