<%@ WebService Language="C#" Class="PluginsService" %>
