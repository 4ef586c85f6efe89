<%@ WebService Language="C#" Class="ServerDetailsService" %>
