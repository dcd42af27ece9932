<%@ Page Language="C#" Inherits="WeltaVex.Contractor.Site.FilterQBasePage" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!CheckLoginSession()) return;
        ProcessRequest();
    }
</script>
