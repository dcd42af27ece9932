using System.Web;

namespace WeltaVex.Contractor.Site.MapView
{
    /// <summary>
    /// The site's entry for MapViewHandler (registered in Web.config at MapView/mapviewsvc.ashx):
    /// one handler object per request, disposed after it has answered.
    /// </summary>
    public class MapViewServiceHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            using (var handler = new MapViewHandler(context))
            {
                handler.ProcessRequest();
            }
        }
    }
}
