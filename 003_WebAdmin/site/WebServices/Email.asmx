<%@ WebService Language="C#" Class="EmailService" %>
