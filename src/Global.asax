<%@ Application Inherits="WcfRestService.Global" Language="C#" %>
