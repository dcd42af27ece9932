using System.Web;

namespace FI.FIC
{
    /// <summary>
    /// Class ImageHandler.
    /// </summary>
    public class ImageHandler
    {
        /// <summary>
        /// Declared but not used by ProcessRequest, which writes no response.
        /// </summary>
        private const string CONTENT_TYPE = "image/jpeg";

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="context">The context.</param>
        public static void ProcessRequest(HttpContext context)
        {
        }
    }
}
