/*
 * Handles the contact page's AJAX calls: a derived page passes in a method name, and
 * ProcessRequest dispatches it to a handler for contacts, users, contact machines or contact
 * jobsites. Each handler checks for a login session and reads its input from the "ClientData" form
 * field. The handler's result is serialized to JSON and written as the whole response. Most
 * handlers catch their own exceptions and return the message as a string, so the client receives
 * either the expected data or a plain JSON string.
 */
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.JobSite;
using WeltaVex.Contractor.Contact;
using WeltaVex.Contractor.MapView;
using WeltaVex.Contractor.Maintenance;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WeltaVex.Contractor.Site.Contact
{
    /// <summary>
    /// Base page for contact related pages
    /// </summary>
    public class ContactBasePage : ContractorBasePage
    {
        /// <summary>
        /// Dispatches on methodName, writes the handler's result as JSON, then ends the response.
        /// An unrecognized name leaves ret null, so the client receives the JSON literal null.
        /// </summary>
        protected void ProcessRequest(string methodName)
        {
            object ret = null;
            try
            {
                switch (methodName)
                {
                    case "GetContacts":
                        ret = GetContacts();
                        break;
                    case "SaveContact":
                        ret = SaveContact();
                        break;
                    case "GetUsers":
                        ret = GetUsers();
                        break;
                    case "DeleteContact":
                        ret = DeleteContact();
                        break;
                    case "GetSelectedMachines":
                        ret = GetSelectedMachines();
                        break;
                    case "SaveContactMachines":
                        ret = SaveContactMachines();
                        break;
                    case "GetJobsiteList":
                        ret = GetJobsiteList();
                        break;
                    case "GetSelectedJobsites":
                        ret = GetSelectedJobsites();
                        break;
                    case "SaveContactJobsites":
                        ret = SaveContactJobsites();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                SystemParams.WriteLog("error", "ContactBasePage", ex.Message, ex.ToString());
                throw ex;
            }

            // Serialization happens here, after the try block. A lazily ordered sequence returned
            // by a handler is only enumerated at this point.
            var jsonret = JsonConvert.SerializeObject(ret);
            this.Response.Write(jsonret);
            this.Response.End();
        }

        #region Contact
        /// <summary>
        /// Get contacts
        /// </summary>
        /// <returns></returns>
        private object GetContacts()
        {
            try
            {
                // Without a session, the client gets an empty list rather than an error.
                var ls = this.GetCurrentLoginSession();

                ContactInfo[] items = null;
                if (ls != null)
                {
                    string clientData = this.Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    items = ContactManagement.GetContacts(ls.SessionID, null);
                }
                else
                {
                    items = new ContactInfo[0];
                }

                // Sorted by ContactName. The sequence is enumerated when ProcessRequest serializes
                // it.
                return items.OrderBy(m => m.ContactName);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Save contact
        /// </summary>
        /// <returns></returns>
        private string SaveContact()
        {
            try
            {
                var ls = this.GetCurrentLoginSession();
                if (ls != null)
                {
                    string clientData = this.Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    var item = JsonConvert.DeserializeObject<ContactInfo>(clientData);
                    // A blank or whitespace ContactID gets a new GUID string, so every contact
                    // passed to ContactManagement.SaveContact carries an ID. The current user's
                    // UID is passed along with it.
                    if (string.IsNullOrWhiteSpace(item.ContactID))
                    {
                        item.ContactID = Guid.NewGuid().ToString();
                    }
                    ContactManagement.SaveContact(item, this.GetCurrentLoginSession().User.UID);
                    return "OK";
                }
                return "Failed";

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Get users
        /// </summary>
        /// <returns></returns>
        private object GetUsers()
        {
            try
            {
                var ls = this.GetCurrentLoginSession();

                UserInfo[] items = null;
                if (ls != null)
                {
                    // Both filter arguments are passed as null.
                    items = UserManagement.GetUsers(null, null);
                }
                else
                {
                    items = new UserInfo[0];
                }

                // Users are sorted by ID before serialization.
                return items.OrderBy(m => m.ID);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Delete contact
        /// </summary>
        /// <returns></returns>
        private string DeleteContact()
        {
            try
            {
                var ls = this.GetCurrentLoginSession();
                if (ls != null)
                {
                    string clientData = this.Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    ContactManagement.DeleteContact(clientData);
                    return "OK";
                }
                return "Failed";

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion

        #region Machines
        /// <summary>
        /// Get selected machines for the contactID
        /// </summary>
        /// <returns></returns>
        private MaintenanceMachineInfo[] GetSelectedMachines()
        {
            var ls = this.GetCurrentLoginSession();
            if (ls == null)
            {
                return new MaintenanceMachineInfo[0];
            }
            string contactID = this.Request.Form["ClientData"];
            var machines = ContactManagement.GetContactMachinesByID(contactID);
            // Machines come back sorted by VIN.
            return machines.OrderBy(m => m.VIN).ToArray();
        }

        /// <summary>
        /// Save the machines for this contact
        /// </summary>
        /// <returns></returns>
        private string SaveContactMachines()
        {
            try
            {
                var ls = this.GetCurrentLoginSession();
                if (ls != null)
                {
                    // The split on 'ª' happens before HTML-decoding, so a separator that arrives
                    // entity-encoded stays inside its part. If there is no separator,
                    // clientData[1] throws, and the catch returns that exception's message.
                    string[] clientData = this.Request.Form["ClientData"].Split('ª');
                    string contactID = HttpUtility.HtmlDecode(clientData[0]);
                    string selectedMachines = HttpUtility.HtmlDecode(clientData[1]);
                    var items = JsonConvert.DeserializeObject<string[]>(selectedMachines);

                    // The machine IDs are saved against the contact together with the site's
                    // configured company ID rather than anything taken from the request.
                    ContactManagement.SaveContactMachines(contactID, SystemParams.CompanyID, items);
                    return "OK";
                }
                return "Failed";

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion

        #region jobsites

        /// <summary>
        /// Get all of the jobsites for the current company
        /// </summary>
        /// <returns></returns>
        private object GetJobsiteList()
        {
            try
            {
                JobSiteViewItem[] ret = null;
                var ls = this.GetCurrentLoginSession();
                if (ls != null)
                {
                    string clientData = this.Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);

                    // A JobSiteProvider client is created for the call, and jobsites are fetched
                    // for SystemParams.CompanyID.
                    var client = this.CreateClient<JobSiteProvider>(null);
                    var items = client.GetJobSiteItems(SystemParams.CompanyID, "", false);

                    List<JobSiteViewItem> ls2 = new List<JobSiteViewItem>();
                    // Only ID and Name are copied into each view item, which keeps the JSON sent
                    // to the client small.
                    foreach (var item in items)
                    {
                        JobSiteViewItem vitem = new JobSiteViewItem();
                        vitem.ID = item.ID;
                        vitem.Name = item.Name;
                        
                        ls2.Add(vitem);
                    }

                    ret = ls2.ToArray();
                }
                else
                {
                    ret = new JobSiteViewItem[0];
                }

                return ret;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// get the selected jobsites for a designated contactID
        /// </summary>
        /// <returns></returns>
        private object GetSelectedJobsites()
        {
            try
            {
                JobSiteViewItem[] ret = null;
                var ls = this.GetCurrentLoginSession();
                if (ls != null)
                {
                    string clientData = this.Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    ret = ContactManagement.GetContactJobsitesByID(clientData);
                }
                else
                {
                    ret = new JobSiteViewItem[0];
                }

                return ret;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Save jobsites selected for this contactID
        /// </summary>
        /// <returns></returns>
        private string SaveContactJobsites()
        {
            try
            {
                var ls = this.GetCurrentLoginSession();
                if (ls != null)
                {
                    string[] clientData = this.Request.Form["ClientData"].Split('ª');
                    string contactID = HttpUtility.HtmlDecode(clientData[0]);
                    string selectedJobsites = HttpUtility.HtmlDecode(clientData[1]);
                    var items = JsonConvert.DeserializeObject<string[]>(selectedJobsites);

                    // As with machines, the company ID comes from SystemParams and not from the
                    // client.
                    ContactManagement.SaveContactJobsites(contactID, SystemParams.CompanyID, items);
                    return "OK";
                }
                return "Failed";

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion
    }
}
