<%@ WebService Language="C#" Class="SearchService" %>
