<%@ WebService Language="C#" Class="ModerationService" %>
