<%@ Control Language="C#" Inherits="InformationPanel" %>
<div>
  <asp:Image ID="InformationImage" runat="server" AlternateText="" />
  <b><asp:Literal ID="TitleLiteral" runat="server" /></b>
  <div><asp:Literal ID="BodyLiteral" runat="server" /></div>
</div>
