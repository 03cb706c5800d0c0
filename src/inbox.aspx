<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvviTia.MobileEmail.Web.Inbox" %>
<html><body><asp:Label id="Label1" runat="server" /></body></html>
