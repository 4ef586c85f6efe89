<%@ WebService Language="C#" Class="DatabaseService" %>
