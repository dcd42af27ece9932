<%@ Page Language="C#" Inherits="WeltaVex.Contractor.Site.PrintBasePage" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!CheckLoginSession()) return;
        Response.Write(ProcessRequest());
    }
</script>
