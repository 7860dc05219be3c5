<%@ Application Inherits="EasyPayMobile.Global" Language="C#" %>
