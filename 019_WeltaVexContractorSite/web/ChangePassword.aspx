<%@ Page Language="C#" Inherits="WeltaVex.Contractor.Site.ChangePasswordBasePage" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!CheckLoginSession()) return;
        if (Request.Params["MethodName"] != null) ProcessRequest();
    }
</script>
