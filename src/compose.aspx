<%@ Page Language="c#" AutoEventWireup="false" Inherits="EvviTia.MobileEmail.Web.compose" %>
<html><body><form runat="server">
To <asp:TextBox id="to" runat="server" /><br>
Cc <asp:TextBox id="cc" runat="server" /><br>
Bcc <asp:TextBox id="bcc" runat="server" /><br>
Subject <asp:TextBox id="subject" runat="server" /><br>
<asp:TextBox id="body" TextMode="MultiLine" Rows="8" runat="server" /><br>
<asp:TextBox id="re" style="display:none" runat="server" />
<asp:Button id="send" Text="Send" runat="server" />
</form></body></html>
