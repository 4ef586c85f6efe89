<%@ WebService Language="C#" Class="GeneralService" %>
