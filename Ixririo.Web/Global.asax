<%@ Application Inherits="Ixririo.Web.MvcApplication" Language="C#" %>
