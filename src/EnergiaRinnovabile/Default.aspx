<%@ Page Title="Accesso" Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="SUAP.Default" %>

<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:Label runat="server" AssociatedControlID="txtUserName" Text="Nome utente" />
    <asp:TextBox ID="txtUserName" runat="server" />
    <asp:Label runat="server" AssociatedControlID="txtPassword" Text="Password" />
    <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
    <asp:Button ID="btnLogin" runat="server" Text="Accedi" OnClick="btnLogin_Click" />
</asp:Content>
