using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// What the data table providers ask of a data table while loading it: whether it is active,
    /// the notice sent when a failing table is switched off, and the indexes of its local copy.
    /// </summary>
    public partial class DataTableManager
    {
        /// <summary>
        /// The table's IsActive flag; false for an unknown table.
        /// </summary>
        public bool GetDatatableActive(string dataTableIID)
        {
            object value = FICDbAccess.GetRC1BySQL("select IsActive from DataTable where IID={0}", dataTableIID);
            if (value == null || Convert.IsDBNull(value))
            {
                return false;
            }
            return value is bool ? (bool)value : FIDbAccess.GetFieldInt(value, 0) > 0;
        }

        /// <summary>
        /// Tells the enabled administrators with an e-mail address that the data table was
        /// switched off after its query kept running past its time-out. Nothing is sent when
        /// there is no such administrator.
        /// </summary>
        public void SendDataTableAutoDisabledEmail(string dataTableName, int queryTimeout, string webSiteUrl, string supportEmail)
        {
            var admins = (FICHostEnvironment.GetUsers(true) ?? new FICUserInfo[0])
                .Where(u => u != null && u.Enabled && !string.IsNullOrEmpty(u.Email)
                    && (u.UserType == FICUserTypes.Admin || u.UserType == FICUserTypes.SuperAdmin || u.UserType == FICUserTypes.UserType_HostAdmin))
                .Select(u => u.Email).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (admins.Count == 0)
            {
                return;
            }
            var message = new MailMessage();
            foreach (string address in admins)
            {
                message.To.Add(address);
            }
            message.Subject = "Data table \"" + dataTableName + "\" has been disabled";
            message.Body = "The data table \"" + dataTableName + "\" has been disabled because loading its data took longer than its time-out of "
                + queryTimeout + " seconds." + Environment.NewLine
                + "Please check the data table and enable it again."
                + (string.IsNullOrEmpty(webSiteUrl) ? string.Empty : Environment.NewLine + "Site: " + webSiteUrl)
                + (string.IsNullOrEmpty(supportEmail) ? string.Empty : Environment.NewLine + "Support: " + supportEmail);
            FICHostEnvironment.SendMailAsyc(message);
        }

        /// <summary>
        /// The index definitions a data table keeps for its local copy (DataTableIndexes): a JSON
        /// array or an XML list of Name and Fields pairs. Empty text gives none; definitions
        /// without a name or fields are skipped.
        /// </summary>
        public IEnumerable<IndexNode> GetIndexes(string indexes)
        {
            var result = new List<IndexNode>();
            if (string.IsNullOrWhiteSpace(indexes))
            {
                return result;
            }
            string text = indexes.Trim();
            if (text.StartsWith("<"))
            {
                foreach (XElement e in XElement.Parse(text).DescendantsAndSelf().Where(m => Value(m, "Fields") != null))
                {
                    result.Add(new IndexNode { Name = Value(e, "Name"), Fields = Value(e, "Fields") });
                }
            }
            else
            {
                result.AddRange(new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(text)
                    .Select(m => new IndexNode { Name = Convert.ToString(Get(m, "Name")), Fields = Convert.ToString(Get(m, "Fields")) }));
            }
            return result.Where(m => !string.IsNullOrEmpty(m.Name) && !string.IsNullOrEmpty(m.Fields)).ToList();
        }

        private static string Value(XElement e, string name)
        {
            XAttribute a = e.Attributes().FirstOrDefault(m => string.Equals(m.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
            if (a != null)
            {
                return a.Value;
            }
            XElement child = e.Elements().FirstOrDefault(m => string.Equals(m.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
            return child == null ? null : child.Value;
        }

        private static object Get(Dictionary<string, object> item, string name)
        {
            var pair = item.FirstOrDefault(m => string.Equals(m.Key, name, StringComparison.OrdinalIgnoreCase));
            return pair.Value;
        }
    }
}
