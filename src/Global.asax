<%@ Application Inherits="EvviTia.MobileEmail.Web.Global" %>
