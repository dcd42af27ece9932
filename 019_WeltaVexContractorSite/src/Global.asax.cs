using System;
using System.Web;

namespace WeltaVex.Contractor.Site
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            // The program's start: FIC's host environment is the site's, then the FIC database objects,
            // then the chart e-mail sender (it runs only where the FIC licence allows e-mail subscriptions).
            WeltaVex.Contractor.WeltaVexHost.Init();
            WeltaVex.Contractor.SystemParams.CreateDbObjects();
            FI.FIC.Email.ChartProvider.StartSend();
        }
    }
}
