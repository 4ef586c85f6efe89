<%@ WebService Language="C#" Class="NewsFeedsService" %>
