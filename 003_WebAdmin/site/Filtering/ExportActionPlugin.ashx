<%@ WebHandler Language="C#" Class="WebAdmin.Filtering.ExportActionPlugin" %>
