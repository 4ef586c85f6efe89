<%@ WebService Language="C#" Class="WebAdmin.UsersService" %>
