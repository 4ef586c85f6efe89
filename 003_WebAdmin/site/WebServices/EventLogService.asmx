<%@ WebService Language="C#" Class="EventLogService" %>
