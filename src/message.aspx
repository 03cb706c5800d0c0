<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvviTia.MobileEmail.Web.message" %>
<html><body><asp:Label id="Label1" runat="server" /></body></html>
