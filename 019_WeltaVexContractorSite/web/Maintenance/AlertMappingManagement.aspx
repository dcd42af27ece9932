<%@ Page Language="C#" Inherits="WeltaVex.Contractor.Site.Maintenance.AlertsBasePage" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!CheckLoginSession()) return;
        string methodName = Request.Params["MethodName"];
        if (methodName != null) ProcessRequest(methodName);
    }
</script>
