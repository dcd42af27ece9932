<%@ Application Inherits="WeltaVex.Contractor.Site.Global" Language="C#" %>
