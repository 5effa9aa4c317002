<%@ Application Language="C#" %>
<script runat="server">
    void Application_BeginRequest(object sender, EventArgs e)
    {
        DirectoryHelper.SetIBVPath(Server, Request);
    }
</script>
