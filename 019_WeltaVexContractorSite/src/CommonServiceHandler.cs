using System.Web;

namespace WeltaVex.Contractor.Site
{
    /// <summary>
    /// The site's entry for CommonHttpRequestHandler (registered in Web.config at commonsvc.ashx):
    /// one handler object per request, disposed after it has answered.
    /// </summary>
    public class CommonServiceHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            using (var handler = new CommonHttpRequestHandler(context))
            {
                handler.ProcessRequest();
            }
        }
    }
}
