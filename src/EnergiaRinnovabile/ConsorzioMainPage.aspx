<%@ Page Title="Consorzio" Language="C#" MasterPageFile="~/Site.master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    Benvenuto <%: User.Identity.Name %>
</asp:Content>
