<%@ WebService Language="C#" Class="WebInterfaceService" %>
