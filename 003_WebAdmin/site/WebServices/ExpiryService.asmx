<%@ WebService Language="C#" Class="ExpiryService" %>
