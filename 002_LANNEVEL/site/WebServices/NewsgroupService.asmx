<%@ WebService Language="C#" Class="NewsgroupService" %>
