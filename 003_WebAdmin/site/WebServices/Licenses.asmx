<%@ WebService Language="C#" Class="LicensesService" %>
