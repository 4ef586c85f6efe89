<%@ WebService Language="C#" Class="ArticlesService" %>
