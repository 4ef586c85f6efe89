<%@ WebService Language="C#" Class="RemovalService" %>
