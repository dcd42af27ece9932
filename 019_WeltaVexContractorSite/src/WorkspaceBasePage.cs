using Zenlanix;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Fleet.Services.Workspace;
using Foresight.fleetcommon;
using Foresight.IntegrationAPI.Eagle.WETS;
using WeltaVex.Contractor.Bl;
using System.Web;
using Zenlanix.Standard;
using Foresight.fleetcommon.Site;
using Zenlanix.Fleet.Services.Equipment;
using Zenlanix.Fleet.Services.Task;
using Zenlanix.Fleet.Services.Operator;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.Billing;
using Zenlanix.Fleet.Services.Result;
using Zenlanix.Fleet.Services.Quote;
using Zenlanix.Fleet.Services.Message;
using ForesightCredential.Client;
using ForesightCredential.Client.Credential;
using Zenlanix.Fleet.Services.Training;
using Zenlanix.Fleet.Services.Security;
using Zenlanix.Fleet.Services.Security.User;
using Zenlanix.Fleet.Services.SLA;
namespace WeltaVex.Contractor.Site
{
    public class WorkspaceBasePage : ContractorBasePage
    {
        protected void ProcessRequest(string method)
        {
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
