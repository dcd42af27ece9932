/*
 * Serves asset documents and meter readings (odometer and engine hours) to the contractor site's
 * client script. Each handler checks for a login session and reads a ClientData request value. It
 * is either a 'ª'-separated "company ª id" pair from the posted form or an HTML-decoded JSON
 * object. An empty company falls back to SystemParams.CompanyID, and a service client is created
 * for that company. Service records are copied into the page's own item types with
 * Helper.CloneProperty, sometimes rounding values or shifting times by the client's minute offset.
 * Every handler returns object: an array, "OK"/"Failed", or the message of any caught exception,
 * so the caller must tell these apart by shape.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.Device;
using Zenlanix.Fleet.Services.User;

using WeltaVex.Contractor.Machines;

using WeltaVex.Contractor.Maintenance;
using System.Web.UI;

using System.Web.UI.WebControls;
using System.Xml.Serialization;

namespace WeltaVex.Contractor.Site
{
    public partial class MachineDeviceBasePage : ContractorBasePage
    {

        /// <summary>
        /// Lists the documents attached to one asset, ordered by AddedOn. ClientData is "company ª
        /// assetid"; for example "ª 42" gives an empty company, which becomes
        /// SystemParams.CompanyID, and asset 42. With no session the result is an empty array.
        /// Errors come back as a plain message string rather than an array.
        /// </summary>
        private object GetAttachments()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession != null)
                {
                    // If the form has no ClientData field, Split is called on null and throws. A
                    // value with no 'ª' leaves clientsParams with one element, so index 1 throws.
                    // Both land in the catch.
                    string[] clientsParams = Request.Form["ClientData"].Split('ª');
                    string CompanyID = HttpUtility.HtmlDecode(clientsParams[0]);
                    // A non-numeric asset id makes Convert.ToInt64 throw FormatException, which
                    // the catch turns into its message.
                    long assetid = Convert.ToInt64(HttpUtility.HtmlDecode(clientsParams[1]));
                    if (string.IsNullOrEmpty(CompanyID))
                        CompanyID = SystemParams.CompanyID;
                    // The provider is created for the resolved company, so the fallback above must
                    // run first or an empty id would reach CreateClient.
                    var provider = CreateClient<AssetDocumentProvider>(CompanyID);
                    AssetDocumentInfo[] items = provider.GetAssetDocuments(CompanyID, assetid);
                    // A null or empty service reply becomes an empty array, so the client sees an
                    // empty list rather than null.
                    if (items == null || items.Length == 0)
                        return new AssetDocumentItem[] { };
                    List<AssetDocumentItem> tempitems = new List<AssetDocumentItem>();
                    foreach (AssetDocumentInfo info in items)
                    {
                        AssetDocumentItem doc = new AssetDocumentItem();
                        // CloneProperty fills the page-side item from the service record; the loop
                        // keeps one item per record.
                        Helper.CloneProperty(doc, info);
                        tempitems.Add(doc);
                    }
                    // OrderBy is a stable sort, so documents with equal AddedOn keep the order the
                    // service returned; ToArray materializes the lazy query before returning.
                    var oitems = tempitems.OrderBy(m => m.AddedOn);
                    return oitems.ToArray();
                }
                else
                    return new AssetDocumentItem[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Stores a new document for an asset from a JSON AssetDocumentItem in ClientData, plus an
        /// optional posted file. The acting user's UID is passed so the service can record who
        /// added it. It returns "OK" after the call, "Failed" without a session, or an exception
        /// message.
        /// </summary>
        private object UploadAssetDocument()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    // Request.Params merges query string, form, cookies and server variables, so
                    // ClientData may arrive by either GET or POST here.
                    string clientdata = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    // A body of "null" deserializes to a null doc, and the next line then throws
                    // into the catch.
                    AssetDocumentItem doc = JsonConvert.DeserializeObject<AssetDocumentItem>(clientdata);

                    if (string.IsNullOrEmpty(doc.CustomerID))
                        doc.CustomerID = SystemParams.CompanyID;
                    byte[] file_buffer = null;
                    // For any FileType other than "url" (compared ignoring case, so "URL" or "Url"
                    // also skip this block) the first uploaded file is read into bytes. A null
                    // FileType throws on ToLower.
                    if (string.Compare("url", doc.FileType.ToLower(), true) != 0)
                    {
                        HttpPostedFile postedfile = null;
                        // When a non-url document arrives with no file, file_buffer stays null and
                        // is still passed to the service.
                        if (Request.Files.Count > 0)
                        {
                            // Only Files[0] is read; any further posted files are ignored.
                            postedfile = Request.Files[0];
                            file_buffer = ConvertFile2bytes(postedfile);
                        }
                    }
                    var provider = CreateClient<AssetDocumentProvider>(doc.CustomerID);
                    // A url-type document reaches the service with a null buffer and its Url; a
                    // file-type one carries the bytes together with whatever Url the JSON held.
                    provider.UploadAssetDocument(doc.CustomerID, doc.AssetID, doc.Name, doc.Description, doc.FileType,
                        doc.Url, doc.VisibleOnWorkOrder, doc.VisibleOnMap, doc.VisibleOnMobile, file_buffer, session.User.UID);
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
        /// Edits an existing document's name, description, visibility flags and Url, identified by
        /// doc.Id, for the company in the JSON. No file content is sent, so the stored file itself
        /// is not replaced. It returns "OK", "Failed" without a session, or an exception message.
        /// </summary>
        private object UpdateAssetDocument()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientdata = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    AssetDocumentItem doc = JsonConvert.DeserializeObject<AssetDocumentItem>(clientdata);

                    // Same company fallback as the other handlers: an empty CustomerID in the JSON
                    // means the site's own company.
                    if (string.IsNullOrEmpty(doc.CustomerID))
                        doc.CustomerID = SystemParams.CompanyID;
                    var provider = CreateClient<AssetDocumentProvider>(doc.CustomerID);
                    
                    provider.UpdateAssetDocument(doc.CustomerID,doc.Id, doc.Name, doc.Description, doc.VisibleOnWorkOrder, 
                        doc.VisibleOnMap, doc.VisibleOnMobile, doc.Url, session.User.UID);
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
        /// Removes one document. ClientData is "company ª documentid", and the acting user's UID is
        /// passed along with it. The id stays a string until the service call, so a non-numeric id
        /// throws FormatException there and the reply is the exception message, not "OK".
        /// </summary>
        private object DeleteAttachment()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string[] clientsParams = Request.Form["ClientData"].Split('ª');
                    string CompanyID = HttpUtility.HtmlDecode(clientsParams[0]);
                    string id = HttpUtility.HtmlDecode(clientsParams[1]);
                    if (string.IsNullOrEmpty(CompanyID))
                        CompanyID = SystemParams.CompanyID;
                    var provider = CreateClient<AssetDocumentProvider>(CompanyID);
                    provider.DeleteAssetDocument(CompanyID,Convert.ToInt64(id), session.User.UID);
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
        /// Returns the asset's current odometer entries from AssetQueryClient as OdometerInfo
        /// items, in the order the service gives them; nothing is sorted or rounded. ClientData is
        /// "company ª assetid".
        /// </summary>
        private object GetAssetCurrentOdometer()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession != null)
                {
                    string[] clientsParams = Request.Form["ClientData"].Split('ª');
                    string CompanyID = HttpUtility.HtmlDecode(clientsParams[0]);
                    string assetid = HttpUtility.HtmlDecode(clientsParams[1]);
                    if (string.IsNullOrEmpty(CompanyID))
                        CompanyID = SystemParams.CompanyID;
                    var assetClient = CreateClient<AssetQueryClient>(CompanyID);
                    // assetid was decoded as a string, so a bad value fails here in
                    // Convert.ToInt64 and comes back as the exception message.
                    AssetOdometerInfo[] items = assetClient.GetAssetCurrentOdometer(CompanyID, Convert.ToInt64(assetid));
                    if (items == null || items.Length == 0)
                        return new OdometerInfo[] { };
                    List<OdometerInfo> tempitems = new List<OdometerInfo>();
                    foreach (AssetOdometerInfo info in items)
                    {
                        OdometerInfo dItem = new OdometerInfo();
                        Helper.CloneProperty(dItem, info);
                        tempitems.Add(dItem);
                    }

                    return tempitems.ToArray();
                }
                else
                    return new OdometerInfo[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Returns the most recent Calamp odometer history for one asset ("company ª assetid") from
        /// AssetDataAdjustClient. Each record is copied to CalampOdometerInfo with Gps_Calc and
        /// VBUS_Calc rounded to two decimals.
        /// </summary>
        private object GetCalampOdometerHistory()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession != null)
                {
                    string[] clientsParams = Request.Form["ClientData"].Split('ª');
                    string CompanyID = HttpUtility.HtmlDecode(clientsParams[0]);
                    string assetid = HttpUtility.HtmlDecode(clientsParams[1]);
                    if (string.IsNullOrEmpty(CompanyID))
                        CompanyID = SystemParams.CompanyID;
                    DateTime endTime = DateTime.Now.ToUniversalTime();
                    var assetClient =
                        CreateClient<AssetDataAdjustClient>(CompanyID);
                    // Only the asset id and company are sent; the service chooses which recent
                    // records count as "most recent".
                    CalampOdoInfo[] items = assetClient.GetMostRecentCalampOdometerHistory(CompanyID, Convert.ToInt64(assetid));
                    if (items == null || items.Length == 0)
                        return new CalampOdoInfo[] { };
                    List<CalampOdometerInfo> tempitems = new List<CalampOdometerInfo>();
                    foreach (CalampOdoInfo info in items)
                    {
                        CalampOdometerInfo dItem = new CalampOdometerInfo();
                        Helper.CloneProperty(dItem, info);
                        // Math.Round with two digits rounds halves to even; for example 12.3456
                        // becomes 12.35 and 7.1 stays 7.1. Only these two values are rounded, and
                        // other copied fields stay as the service sent them.
                        dItem.Gps_Calc = Math.Round(dItem.Gps_Calc, 2);
                        dItem.VBUS_Calc = Math.Round(dItem.VBUS_Calc, 2);
                        tempitems.Add(dItem);

                    }

                    return tempitems.ToArray(); ;
                }
                else
                    return new CalampOdoInfo[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Asks the service how the Calamp odometer history would look for a proposed reading. The
        /// JSON AdjustOdometerInfo carries asset, Odometer, UOM, the date entered and the client's
        /// OffsetMinute. The date is shifted by the offset before the call, and each returned row
        /// gets a local time shifted back by the same offset.
        /// </summary>
        private object GetCalampOdometerHistoryPreview()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession != null)
                {
                    string clientdata = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    AdjustOdometerInfo info = JsonConvert.DeserializeObject<AdjustOdometerInfo>(clientdata);
                    if (string.IsNullOrEmpty(info.CustomerID))
                        info.CustomerID = SystemParams.CompanyID;
                    // Subtracting OffsetMinute removes the client's offset; for example 10:00
                    // entered with OffsetMinute 480 becomes 02:00 for the service.
                    DateTime odometerdate = info.OdometerDate.AddMinutes(-info.OffsetMinute);
                    CalampOdoInfo[] items = CreateClient<AssetDataAdjustClient>(info.CustomerID).GetCalampOdometerHistoryPreview(info.CustomerID,
                       info.AssetID, info.Odometer, info.UOM, odometerdate);
                    if (items == null || items.Length == 0)
                        return new CalampOdoInfo[] { };
                    List<CalampOdometerInfo> tempitems = new List<CalampOdometerInfo>();
                    foreach (CalampOdoInfo item in items)
                    {
                        CalampOdometerInfo dItem = new CalampOdometerInfo();
                        Helper.CloneProperty(dItem, item);
                        // AsofTimeLocal reverses the earlier shift so the client sees rows in its
                        // own time; with OffsetMinute 480, an AsofTime of 02:30 shows as 10:30.
                        dItem.AsofTimeLocal = dItem.AsofTime.AddMinutes(info.OffsetMinute);
                        dItem.Gps_Calc = Math.Round(dItem.Gps_Calc, 2);
                        dItem.VBUS_Calc = Math.Round(dItem.VBUS_Calc, 2);
                        tempitems.Add(dItem);

                    }

                    return tempitems.ToArray(); ;
                }
                else
                    return new CalampOdoInfo[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Same flow as the Calamp odometer history but for Pedigree records: "company ª assetid"
        /// in, the service's most recent Pedigree odometer history out. Gps_Calc and VBUS_Calc are
        /// rounded to two decimals.
        /// </summary>
        private object GetPedigreeOdometerHistory()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession != null)
                {
                    string[] clientsParams = Request.Form["ClientData"].Split('ª');
                    string CompanyID = HttpUtility.HtmlDecode(clientsParams[0]);
                    string assetid = HttpUtility.HtmlDecode(clientsParams[1]);
                    if (string.IsNullOrEmpty(CompanyID))
                        CompanyID = SystemParams.CompanyID;
                    DateTime endTime = DateTime.Now.ToUniversalTime();
                    var assetClient =
                        CreateClient<AssetDataAdjustClient>(CompanyID);
                    PedigreeOdoInfo[] items = assetClient.GetMostRecentPedigreeOdometerHistory(CompanyID, Convert.ToInt64(assetid));
                    // A null or empty reply yields an empty array, so the client receives an empty
                    // list.
                    if (items == null || items.Length == 0)
                        return new CalampOdoInfo[] { };
                    List<PedigreeOdometerInfo> tempitems = new List<PedigreeOdometerInfo>();
                    foreach (PedigreeOdoInfo info in items)
                    {
                        PedigreeOdometerInfo dItem = new PedigreeOdometerInfo();
                        Helper.CloneProperty(dItem, info);
                        dItem.Gps_Calc = Math.Round(dItem.Gps_Calc, 2);
                        dItem.VBUS_Calc = Math.Round(dItem.VBUS_Calc, 2);
                        tempitems.Add(dItem);

                    }

                    return tempitems.ToArray(); ;
                }
                else
                    return new PedigreeOdometerInfo[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Previews Pedigree odometer history for a proposed reading. It applies the same offset
        /// handling as the Calamp preview: the entered date minus OffsetMinute goes to the service,
        /// and AsofTime plus OffsetMinute becomes AsofTimeLocal on each row.
        /// </summary>
        private object GetPedigreeOdometerHistoryPreview()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession != null)
                {
                    string clientdata = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    AdjustOdometerInfo info = JsonConvert.DeserializeObject<AdjustOdometerInfo>(clientdata);
                    if (string.IsNullOrEmpty(info.CustomerID))
                        info.CustomerID = SystemParams.CompanyID;
                    // With a negative OffsetMinute such as -300, subtracting it moves the date
                    // five hours later, so the sign of the offset decides the direction.
                    DateTime odometerdate = info.OdometerDate.AddMinutes(-info.OffsetMinute);
                    PedigreeOdoInfo[] items = CreateClient<AssetDataAdjustClient>(info.CustomerID).GetPedigreeOdometerHistoryPreview(info.CustomerID,
                         info.AssetID, info.Odometer, info.UOM, odometerdate);
                    if (items == null || items.Length == 0)
                        return new CalampOdoInfo[] { };
                    List<PedigreeOdometerInfo> tempitems = new List<PedigreeOdometerInfo>();
                    foreach (PedigreeOdoInfo item in items)
                    {
                        PedigreeOdometerInfo dItem = new PedigreeOdometerInfo();
                        Helper.CloneProperty(dItem, item);
                        dItem.AsofTimeLocal = dItem.AsofTime.AddMinutes(info.OffsetMinute);
                        dItem.Gps_Calc = Math.Round(dItem.Gps_Calc, 2);
                        dItem.VBUS_Calc = Math.Round(dItem.VBUS_Calc, 2);
                        tempitems.Add(dItem);

                    }

                    return tempitems.ToArray(); ;
                }
                else
                    return new PedigreeOdometerInfo[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Returns the most recent SmartWitness odometer history for "company ª assetid". Only
        /// Gps_Calc is rounded to two decimals.
        /// </summary>
        private object GetSmartWitnessOdometerHistory()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession != null)
                {
                    string[] clientsParams = Request.Form["ClientData"].Split('ª');
                    string CompanyID = HttpUtility.HtmlDecode(clientsParams[0]);
                    string assetid = HttpUtility.HtmlDecode(clientsParams[1]);
                    if (string.IsNullOrEmpty(CompanyID))
                        CompanyID = SystemParams.CompanyID;
                    DateTime endTime = DateTime.Now.ToUniversalTime();
                    var assetClient =
                        CreateClient<AssetDataAdjustClient>(CompanyID);
                    SmartWitnessOdoInfo[] items = assetClient.GetMostRecentSmartWitnessOdometerHistory(CompanyID, Convert.ToInt64(assetid));
                    if (items == null || items.Length == 0)
                        return new CalampOdoInfo[] { };
                    List<SmartWitnessOdometerInfo> tempitems = new List<SmartWitnessOdometerInfo>();
                    foreach (SmartWitnessOdoInfo info in items)
                    {
                        SmartWitnessOdometerInfo dItem = new SmartWitnessOdometerInfo();
                        Helper.CloneProperty(dItem, info);
                        // VBUS_Calc is not touched for these records; only the GPS-based value is
                        // rounded.
                        dItem.Gps_Calc = Math.Round(dItem.Gps_Calc, 2);
                        tempitems.Add(dItem);

                    }

                    return tempitems.ToArray(); ;
                }
                else
                    return new SmartWitnessOdometerInfo[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Previews SmartWitness odometer history for a proposed Odometer and UOM at the entered
        /// date. It uses the same OffsetMinute shift out and back as the other previews, and rounds
        /// only Gps_Calc.
        /// </summary>
        private object GetSmartWitnessOdometerHistoryPreview()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession != null)
                {
                    string clientdata = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    AdjustOdometerInfo info = JsonConvert.DeserializeObject<AdjustOdometerInfo>(clientdata);
                    if (string.IsNullOrEmpty(info.CustomerID))
                        info.CustomerID = SystemParams.CompanyID;
                    DateTime odometerdate = info.OdometerDate.AddMinutes(-info.OffsetMinute);
                    SmartWitnessOdoInfo[] items = CreateClient<AssetDataAdjustClient>(info.CustomerID).GetSmartWitnessOdometerHistoryPreview(info.CustomerID,
                        info.AssetID, info.Odometer, info.UOM, odometerdate);
                    if (items == null || items.Length == 0)
                        return new CalampOdoInfo[] { };
                    List<SmartWitnessOdometerInfo> tempitems = new List<SmartWitnessOdometerInfo>();
                    foreach (SmartWitnessOdoInfo item in items)
                    {
                        SmartWitnessOdometerInfo dItem = new SmartWitnessOdometerInfo();
                        Helper.CloneProperty(dItem, item);
                        // Rows are shown in client time; AsofTime itself is kept, so both values
                        // travel back to the client.
                        dItem.AsofTimeLocal = dItem.AsofTime.AddMinutes(info.OffsetMinute);
                        dItem.Gps_Calc = Math.Round(dItem.Gps_Calc, 2);
                        tempitems.Add(dItem);

                    }

                    return tempitems.ToArray(); ;
                }
                else
                    return new SmartWitnessOdometerInfo[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Submits an odometer correction for an asset from JSON AdjustOdometerInfo. The entered
        /// date is shifted by OffsetMinute and also converted to the session user's time, and both
        /// values go to AdjustOdometer with DataSource, Odometer, UOM, Notes and the user's UID.
        /// The write happens only for users with IsForesightUser set or with Write permission on
        /// the correction module.
        /// </summary>
        private object SaveAdjustOdometer()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientdata = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    AdjustOdometerInfo info = JsonConvert.DeserializeObject<AdjustOdometerInfo>(clientdata);
                    if (string.IsNullOrEmpty(info.CustomerID))
                        info.CustomerID = SystemParams.CompanyID;
                    var assetClient = CreateClient<AssetQueryClient>(info.CustomerID);
                    AssetBasicInfo assetinfo = assetClient.GetAssetBasicInfoByID(info.CustomerID, info.AssetID);
                    // Same offset removal as in the previews; with OffsetMinute 60, 09:00 entered
                    // becomes 08:00.
                    DateTime odometerdate = info.OdometerDate.AddMinutes(-info.OffsetMinute);
                    // ConvertToUserTimeFromUtc takes the shifted date as its UTC input and yields
                    // the same instant in the session user's time; AdjustOdometer receives that
                    // value and the shifted one.
                    DateTime odometerdateUser = SystemParams.ConvertToUserTimeFromUtc(session.User, odometerdate);
                    bool hasRight = false;
                    // CheckRight runs only for users without IsForesightUser, and it is checked
                    // against SystemParams.CompanyID rather than info.CustomerID.
                    if (!session.User.IsForesightUser)
                        hasRight = CheckRight(SystemParams.CompanyID, (int)ModuleImplementationID.AssetEditRequestCorrectionData, Permissions.Write);
                    // When neither condition holds, the AdjustOdometer call is skipped and
                    // execution continues to the return below.
                    if (session.User.IsForesightUser || hasRight)
                        CreateClient<AssetDataAdjustClient>(info.CustomerID).AdjustOdometer(info.CustomerID,
                            info.AssetID, info.DataSource, odometerdateUser, odometerdate, info.Odometer, info.UOM, info.Notes, session.User.UID);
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
        /// Records a manually typed odometer reading for an asset from JSON AdjustOdometerInfo. It
        /// uses the same permission gate as SaveAdjustOdometer. Unlike that method, only the
        /// offset-shifted date is sent: there is no user-time conversion and no DataSource.
        /// </summary>
        private object AddManuallyInputOdometer()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string clientdata = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    AdjustOdometerInfo info = JsonConvert.DeserializeObject<AdjustOdometerInfo>(clientdata);
                    if (string.IsNullOrEmpty(info.CustomerID))
                        info.CustomerID = SystemParams.CompanyID;
                    // The reading's time goes to the service after removing the client's
                    // OffsetMinute, matching the adjustment handler.
                    DateTime odometerdate = info.OdometerDate.AddMinutes(-info.OffsetMinute);
                    bool hasRight = false;
                    if (!session.User.IsForesightUser)
                        hasRight = CheckRight(SystemParams.CompanyID, (int)ModuleImplementationID.AssetEditRequestCorrectionData, Permissions.Write);
                    // IsForesightUser alone is enough; otherwise the hasRight result from
                    // CheckRight decides whether AddManuallyInputOdometer is called.
                    if (session.User.IsForesightUser || hasRight)
                        CreateClient<AssetDataAdjustClient>(info.CustomerID).AddManuallyInputOdometer(info.CustomerID,
                            info.AssetID, session.User.UID, info.Odometer, info.UOM, odometerdate, info.Notes);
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
        /// Returns the asset's current engine hours entries from AssetQueryClient as
        /// EngineHoursInfo items for "company ª assetid". Values are copied unchanged and in
        /// service order.
        /// </summary>
        private object GetAssetCurrentEngineHours()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession != null)
                {
                    string[] clientsParams = Request.Form["ClientData"].Split('ª');
                    string CompanyID = HttpUtility.HtmlDecode(clientsParams[0]);
                    string assetid = HttpUtility.HtmlDecode(clientsParams[1]);
                    if (string.IsNullOrEmpty(CompanyID))
                        CompanyID = SystemParams.CompanyID;
                    var assetClient = CreateClient<AssetQueryClient>(CompanyID);
                    AssetEngineHoursInfo[] items = assetClient.GetAssetCurrentEngineHours(CompanyID, Convert.ToInt64(assetid));
                    if (items == null || items.Length == 0)
                        return new EngineHoursInfo[] { };
                    List<EngineHoursInfo> tempitems = new List<EngineHoursInfo>();
                    foreach (AssetEngineHoursInfo info in items)
                    {
                        EngineHoursInfo dItem = new EngineHoursInfo();
                        Helper.CloneProperty(dItem, info);
                        tempitems.Add(dItem);
                    }

                    return tempitems.ToArray();
                }
                else
                    return new EngineHoursInfo[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Returns the most recent Calamp engine-hours history for "company ª assetid" from
        /// AssetDataAdjustClient. Gps_Calc and VBUS_Calc are rounded to two decimals, as in the
        /// odometer history.
        /// </summary>
        private object GetCalampEngineHoursHistory()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession != null)
                {
                    string[] clientsParams = Request.Form["ClientData"].Split('ª');
                    string CompanyID = HttpUtility.HtmlDecode(clientsParams[0]);
                    string assetid = HttpUtility.HtmlDecode(clientsParams[1]);
                    if (string.IsNullOrEmpty(CompanyID))
                        CompanyID = SystemParams.CompanyID;
                    DateTime endTime = DateTime.Now.ToUniversalTime();
                    var assetClient =
                        CreateClient<AssetDataAdjustClient>(CompanyID);
                    CalampHourInfo[] items = assetClient.GetMostRecentCalampHourHistory(CompanyID, Convert.ToInt64(assetid));
                    if (items == null || items.Length == 0)
                        return new CalampEngineHoursInfo[] { };
                    List<CalampEngineHoursInfo> tempitems = new List<CalampEngineHoursInfo>();
                    foreach (CalampHourInfo info in items)
                    {
                        CalampEngineHoursInfo dItem = new CalampEngineHoursInfo();
                        Helper.CloneProperty(dItem, info);
                        // For example a Gps_Calc of 1523.4871 is sent as 1523.49.
                        dItem.Gps_Calc = Math.Round(dItem.Gps_Calc, 2);
                        dItem.VBUS_Calc = Math.Round(dItem.VBUS_Calc, 2);
                        tempitems.Add(dItem);

                    }

                    return tempitems.ToArray(); ;
                }
                else
                    return new CalampEngineHoursInfo[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        
        /// <summary>
        /// Previews Calamp engine-hours history for a proposed EngineHours value at the entered
        /// date, using the OffsetMinute shift out and back. Unlike the other preview handlers, this
        /// call goes through AssetQueryClient, and the unit is fixed to "Hour" rather than taken
        /// from the JSON.
        /// </summary>
        private object GetCalampEngineHoursHistoryPreview()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession != null)
                {
                    string clientdata = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    AdjustEngineHoursInfo info = JsonConvert.DeserializeObject<AdjustEngineHoursInfo>(clientdata);
                    if (string.IsNullOrEmpty(info.CustomerID))
                        info.CustomerID = SystemParams.CompanyID;
                    // EngineHoursDate minus OffsetMinute is what the service sees; each row's
                    // AsofTimeLocal later adds the same minutes back.
                    DateTime hoursdate = info.EngineHoursDate.AddMinutes(-info.OffsetMinute);
                    CalampHourInfo[] items = CreateClient<AssetQueryClient>(info.CustomerID).GetCalampHourHistoryPreview(info.CustomerID,
                         info.AssetID, info.EngineHours, "Hour", hoursdate);
                    if (items == null || items.Length == 0)
                        return new CalampEngineHoursInfo[] { };
                    List<CalampEngineHoursInfo> tempitems = new List<CalampEngineHoursInfo>();
                    foreach (CalampHourInfo item in items)
                    {
                        CalampEngineHoursInfo dItem = new CalampEngineHoursInfo();
                        Helper.CloneProperty(dItem, item);
                        dItem.AsofTimeLocal = dItem.AsofTime.AddMinutes(info.OffsetMinute);
                        dItem.Gps_Calc = Math.Round(dItem.Gps_Calc, 2);
                        dItem.VBUS_Calc = Math.Round(dItem.VBUS_Calc, 2);
                        tempitems.Add(dItem);

                    }

                    return tempitems.ToArray(); ;
                }
                else
                    return new CalampEngineHoursInfo[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Returns the most recent Pedigree engine-hours history for "company ª assetid". Only
        /// VBUS_Calc is rounded to two decimals; Gps_Calc is not adjusted here.
        /// </summary>
        private object GetPedigreeEngineHoursHistory()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession != null)
                {
                    string[] clientsParams = Request.Form["ClientData"].Split('ª');
                    string CompanyID = HttpUtility.HtmlDecode(clientsParams[0]);
                    string assetid = HttpUtility.HtmlDecode(clientsParams[1]);
                    if (string.IsNullOrEmpty(CompanyID))
                        CompanyID = SystemParams.CompanyID;
                    DateTime endTime = DateTime.Now.ToUniversalTime();
                    var assetClient =
                        CreateClient<AssetDataAdjustClient>(CompanyID);
                    PedigreeHourInfo[] items = assetClient.GetMostRecentPedigreeHourHistory(CompanyID, Convert.ToInt64(assetid));
                    if (items == null || items.Length == 0)
                        return new PedigreeEngineHoursInfo[] { };
                    List<PedigreeEngineHoursInfo> tempitems = new List<PedigreeEngineHoursInfo>();
                    foreach (PedigreeHourInfo info in items)
                    {
                        PedigreeEngineHoursInfo dItem = new PedigreeEngineHoursInfo();
                        Helper.CloneProperty(dItem, info);
                        dItem.VBUS_Calc = Math.Round(dItem.VBUS_Calc, 2);
                        tempitems.Add(dItem);

                    }

                    return tempitems.ToArray(); ;
                }
                else
                    return new PedigreeEngineHoursInfo[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Previews Pedigree engine-hours history through AssetDataAdjustClient for a proposed
        /// EngineHours value with the unit fixed to "Hour". It applies the usual offset shift and
        /// rounds only VBUS_Calc.
        /// </summary>
        private object GetPedigreeEngineHoursHistoryPreview()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession != null)
                {
                    string clientdata = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    AdjustEngineHoursInfo info = JsonConvert.DeserializeObject<AdjustEngineHoursInfo>(clientdata);
                    if (string.IsNullOrEmpty(info.CustomerID))
                        info.CustomerID = SystemParams.CompanyID;
                    DateTime hoursdate = info.EngineHoursDate.AddMinutes(-info.OffsetMinute);
                    PedigreeHourInfo[] items = CreateClient<AssetDataAdjustClient>(info.CustomerID).GetPedigreeHourHistoryPreview(info.CustomerID,
                       info.AssetID, info.EngineHours, "Hour", hoursdate);
                    if (items == null || items.Length == 0)
                        return new PedigreeEngineHoursInfo[] { };
                    List<PedigreeEngineHoursInfo> tempitems = new List<PedigreeEngineHoursInfo>();
                    foreach (PedigreeHourInfo item in items)
                    {
                        PedigreeEngineHoursInfo dItem = new PedigreeEngineHoursInfo();
                        Helper.CloneProperty(dItem, item);
                        // The returned AsofTime is moved back into client time, so a row at 14:00
                        // with OffsetMinute -120 shows 12:00.
                        dItem.AsofTimeLocal = dItem.AsofTime.AddMinutes(info.OffsetMinute);
                        dItem.VBUS_Calc = Math.Round(dItem.VBUS_Calc, 2);
                        tempitems.Add(dItem);

                    }

                    return tempitems.ToArray(); ;
                }
                else
                    return new PedigreeEngineHoursInfo[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Returns the most recent OEMDD2 engine-hours history for "company ª assetid". These
        /// records carry a single Calculated value, which is rounded to two decimals; there are no
        /// Gps_Calc or VBUS_Calc fields to round.
        /// </summary>
        private object GetOEMDD2EngineHoursHistory()
        {
            try
            {
                var loginsession = GetCurrentLoginSession();
                if (loginsession != null)
                {
                    string[] clientsParams = Request.Form["ClientData"].Split('ª');
                    string CompanyID = HttpUtility.HtmlDecode(clientsParams[0]);
                    string assetid = HttpUtility.HtmlDecode(clientsParams[1]);
                    if (string.IsNullOrEmpty(CompanyID))
                        CompanyID = SystemParams.CompanyID;
                    DateTime endTime = DateTime.Now.ToUniversalTime();
                    var assetClient =
                        CreateClient<AssetDataAdjustClient>(CompanyID);
                    OEMDD2HourInfo[] items = assetClient.GetMostRecentOEMDD2HourHistory(CompanyID, Convert.ToInt64(assetid));
                    if (items == null || items.Length == 0)
                        return new OEMDD2EngineHoursInfo[] { };
                    List<OEMDD2EngineHoursInfo> tempitems = new List<OEMDD2EngineHoursInfo>();
                    foreach (OEMDD2HourInfo info in items)
                    {
                        OEMDD2EngineHoursInfo dItem = new OEMDD2EngineHoursInfo();
                        Helper.CloneProperty(dItem, info);
                        // Math.Round uses half-to-even here too; 250.126 becomes 250.13 and 250.1
                        // is unchanged.
                        dItem.Calculated = Math.Round(dItem.Calculated, 2);
                        tempitems.Add(dItem);

                    }

                    return tempitems.ToArray(); ;
                }
                else
                    return new OEMDD2EngineHoursInfo[] { };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
