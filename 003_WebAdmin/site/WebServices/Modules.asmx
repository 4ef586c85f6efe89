<%@ WebService Language="C#" Class="ModulesService" %>
