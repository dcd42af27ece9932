<%@ Page Language="C#" Inherits="WeltaVex.Contractor.Site.MapViewBasePage" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!CheckLoginSession()) return;
        ProcessRequest();
    }
</script>
