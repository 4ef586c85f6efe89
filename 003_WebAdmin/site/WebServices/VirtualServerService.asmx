<%@ WebService Language="C#" Class="VirtualServerService" %>
