<%@ WebService Language="C#" Class="TradIndexService" %>
