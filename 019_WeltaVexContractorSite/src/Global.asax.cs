using System;
using System.Web;

namespace WeltaVex.Contractor.Site
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            // The program's start: 018's WeltaVexHost.Init() is called here once 018 builds.
        }
    }
}
