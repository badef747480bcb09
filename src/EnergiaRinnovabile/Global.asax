<%@ Application Language="C#" %>

<script runat="server">
    void Application_AuthenticateRequest(object sender, EventArgs e)
    {
        SUAP.Library.Security.FormsAuthenticationUtil.AttachRolesToUser();
    }
</script>
