<%@ WebHandler Language="C#" Class="LANNEVEL.BrariZo.Web.Download" %>
