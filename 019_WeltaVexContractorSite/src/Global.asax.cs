using System;
using System.Web;

namespace WeltaVex.Contractor.Site
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            // The program's start: FIC's host environment is the site's, then the FIC database objects,
            // then the chart e-mail sender (it runs only where the FIC licence allows e-mail subscriptions),
            // then the FRS Xcellerator's precalculation thread and timer (each run checks its licence and
            // settings; database failures are caught and logged there).
            WeltaVex.Contractor.WeltaVexHost.Init();
            WeltaVex.Contractor.SystemParams.CreateDbObjects();
            FI.FIC.Email.ChartProvider.StartSend();
            FI.FIC.FrsCalculator.FRTCache.RPTCacheConfigManager.XcelleratorStart();
        }

        protected void Application_End(object sender, EventArgs e)
        {
            // Stops the Xcellerator's timer and hands its unfinished tasks back to the pool.
            FI.FIC.FrsCalculator.FRTCache.RPTCacheConfigManager.XcelleratorStop();
        }
    }
}
