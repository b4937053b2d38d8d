<%@ Application Inherits="BRILEVIO.WebApiApplication" Language="C#" %>
