<%@ WebService Language="C#" Class="UsersService" %>
