<%@ WebService Language="C#" Class="MailGatewayService" %>
