<%@ WebService Language="C#" Class="NntpService" %>
