/*
 * Holds one machine-task record as settable properties and turns it into XML text by overriding
 * ToString. Callers fill the properties and then call ToString. Nothing is cached, so each call
 * builds a fresh document from the values held at that moment. Each property becomes one child
 * element of the document element, in the fixed order the calls are written. Element names are
 * given as string literals rather than taken from the properties. Text values are passed through
 * as they are, while numbers, dates and flags are turned into text first.
 */
using System;
using System.Xml;
using Zenlanix;

namespace WeltaVex.Contractor.FilterQ
{
    public class MachineTasksNotificationInfo
    {
        /// <summary>
        /// Returns the serialized element list rather than a short summary, so any code that prints
        /// or concatenates an instance gets the full XML text.
        /// </summary>
        public override string ToString()
        {
            // The root comes from XmlHelper.CreateXmlDocument, and every append below hangs its
            // child under that document's DocumentElement.
            XmlDocument lclRespDoc = XmlHelper.CreateXmlDocument();
            // Element names are literals that happen to match the property names. Renaming a
            // property leaves the XML unchanged unless this string is edited too, and reordering
            // these calls reorders the output elements.
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "TaskID", TaskID);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "MachineID", MachineID);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "CurrentJob", CurrentJob);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "JobContact", JobContact);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "JobContactNumber", JobContactNumber);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "JobAddress1", JobAddress1);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "JobAddress2", JobAddress2);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "JobAddressCity", JobAddressCity);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "JobAddressState", JobAddressState);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "JobAddressZip", JobAddressZip);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "OrgMachineCode", OrgMachineCode);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "ManufactuerMake", ManufactuerMake);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "Model", Model);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "SN", SN);
            // double.ToString() with no arguments uses the current culture, so 1234.5 can come out
            // as 1234,5 where the culture uses a comma decimal separator. The same holds for
            // DiffToService and TaskCompletedHours.
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "CumulativeHours", CumulativeHours.ToString());
            // MachineTaskHourCheck is an int, so its text never carries a decimal part.
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "MachineTaskHourCheck", MachineTaskHourCheck.ToString());
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "DiffToService", DiffToService.ToString());
            // DateTime.ToString() also follows the current culture and includes the time. An unset
            // DateTime property is written as its default value, midnight on 1 January of year 1,
            // not as an empty element.
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "ESTServiceNeededBy", ESTServiceNeededBy.ToString());
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "ESTShopDate", ESTShopDate.ToString());
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "UPSTrackingNumber", UPSTrackingNumber);
            // Flags are written as the literal text True or False, the same text bool.ToString()
            // gives, so readers can compare against those exact strings.
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement,"RequestJREToService", RequestJREToService ? "True" : "False");
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "Approved", Approved ? "True" : "False");
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "Priority", Priority);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "CustomerPO", CustomerPO);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "CustomerWO", CustomerWO);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "AlternateAddress1", AlternateAddress1);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "AlternateAddress2", AlternateAddress2);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "AlternateAddressCity", AlternateAddressCity);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "AlternateAddressState", AlternateAddressState);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "AlternateAddressZip", AlternateAddressZip);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "ShipNotes", ShipNotes);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "OrganizationName", OrganizationName);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "TaskComplete", TaskComplete ? "True" : "False");
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "TaskCompletedHours", TaskCompletedHours.ToString());
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "AltJob", AltJob);
            XmlHelper.AppendChildNode(lclRespDoc.DocumentElement, "AltJobSiteContact", AltJobSiteContact);
            // InnerXml of the document is the markup of its child nodes, so the root element set
            // up by CreateXmlDocument is part of the returned string.
            return lclRespDoc.InnerXml;
        }

        //# Machine Tasks
        //Guid #Task ID	
        //Guid #Machine ID	

        public string TaskID { get; set; }

        /// <summary>
        /// Both IDs are held as strings, so ToString writes them unchanged with no check that they
        /// parse as GUIDs.
        /// </summary>
        public string MachineID { get; set; }

        //Text# Current Job	

        public string CurrentJob { get; set; }

        //Text# Job Contact	

        public string JobContact { get; set; }

        //Text# Job Contact #	

        public string JobContactNumber { get; set; }

        //Text# Job Address 1	

        public string JobAddress1 { get; set; }

        //Text# Job Address 2	

        public string JobAddress2 { get; set; }

        //Text# Job Address City	

        public string JobAddressCity { get; set; }

        //Text# Job Address State	

        public string JobAddressState { get; set; }

        //Text# Job Address Zip	

        public string JobAddressZip { get; set; }

        //Text# Org Machine Code	

        public string OrgMachineCode { get; set; }

        //Text# Manufactuer Make	

        public string ManufactuerMake { get; set; }

        //Text# Model	

        public string Model { get; set; }

        //Text# S/N	

        public string SN { get; set; }

        //Number# Cumulative Hours	

        public double CumulativeHours { get; set; }

        //Number# Machine Task Hour Check	

        public int MachineTaskHourCheck { get; set; }

        //Number# Diff to Service	

        public double DiffToService { get; set; }

        //Date# EST Service Needed By	

        public DateTime ESTServiceNeededBy { get; set; }

        //Date# EST Shop Date	

        public DateTime ESTShopDate { get; set; }

        //Text# UPS Tracking Number	

        public string UPSTrackingNumber { get; set; }

        //Boolean# Request JRE To Service	

        public bool RequestJREToService { get; set; }

        //Boolean# Approved	

        public bool Approved { get; set; }

        //Text# Priority	

        public string Priority { get; set; }

        //Text# Customer PO Text#	

        public string CustomerPO { get; set; }

        //Text# Customer WO	

        public string CustomerWO { get; set; }

        //Text# Alternate Address 1	

        public string AlternateAddress1 { get; set; }

        //Text# Alternate Address 2	

        public string AlternateAddress2 { get; set; }

        //Text# Alternate Address City	

        public string AlternateAddressCity { get; set; }

        //Text# Alternate Address State	

        public string AlternateAddressState { get; set; }

        //Text# Alternate Address Zip	

        public string AlternateAddressZip { get; set; }

        //Text# Ship Notes	

        public string ShipNotes { get; set; }

        //Text# Organization Name	

        public string OrganizationName { get; set; }

        //Boolean# TaskComplete 	

        public bool TaskComplete { get; set; }

        //Number TaskCompletedHours

        public double TaskCompletedHours { get; set; }

		/// <summary>
		/// AltJob and AltJobSiteContact are the last two elements written by ToString, after
		/// TaskCompletedHours.
		/// </summary>
		public String AltJob { get; set; }

        public String AltJobSiteContact { get; set; }


	}
}
