<%@ WebService Language="C#" Class="EasyPayMobile.Services.Login" %>
