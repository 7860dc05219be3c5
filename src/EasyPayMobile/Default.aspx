<%@ Page Language="C#" AutoEventWireup="true" Inherits="EasyPayMobile._Default" %>
<!DOCTYPE html>
<html>
<head><title>EasyPay Mobile</title></head>
<body>
    <form id="form1" runat="server">
        <div>EasyPay Mobile services: <a href="LoginMain.aspx">Login</a></div>
    </form>
</body>
</html>
