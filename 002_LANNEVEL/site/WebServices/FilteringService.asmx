<%@ WebService Language="C#" Class="FilteringService" %>
