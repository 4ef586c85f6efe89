<%@ WebService Language="C#" Class="StorageService" %>
