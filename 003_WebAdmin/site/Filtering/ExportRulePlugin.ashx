<%@ WebHandler Language="C#" Class="WebAdmin.Filtering.ExportRulePlugin" %>
