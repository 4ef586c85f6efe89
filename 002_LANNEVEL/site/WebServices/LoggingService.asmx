<%@ WebService Language="C#" Class="LoggingService" %>
