<%@ WebService Language="C#" Class="BloggingService" %>
