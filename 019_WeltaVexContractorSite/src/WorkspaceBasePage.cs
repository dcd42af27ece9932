/*
 * Base page for workspace pages: its ProcessRequest answers with no content, and it pins the
 * jQuery version the pages use.
 */
using Zenlanix;
using Zenlanix.Fleet.Services.User;
using System.Web;
using Zenlanix.Standard;
using Zenlanix.Fleet.Services.Customer;
namespace WeltaVex.Contractor.Site
{
    public class WorkspaceBasePage : ContractorBasePage
    {
        protected void ProcessRequest(string method)
        {
            // Ends the response immediately without writing anything.
            Response.End();
        }
        /// <summary>
        /// Gets the j query version.
        /// </summary>
        /// <value>The j query version.</value>
        public override string JQueryVersion
        {
            get
            {
                return "3.6.0";
            }
        }

    }
}
