/*
 * Serves asset-sharing requests from a client page. ProcessRequest reads the MethodName request
 * parameter, picks one of six handlers, and writes the handler's return value to the response as
 * JSON before ending it. Each handler checks for a login session and reads its arguments from the
 * ClientData form field as HTML-decoded JSON. It falls back to SystemParams.CompanyID when no
 * customer id is given, then calls a ShareAssetsProvider created for that customer. Handlers catch
 * their own errors, log them and return the exception message, so the client receives that string
 * in place of data.
 */
using Zenlanix;
using Zenlanix.Fleet.Services.Asset;
using WeltaVex.Contractor.Machines;
using WeltaVex.Contractor.Site;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;


namespace WeltaVex.Contractor.Site.Asset
{
    public class ShareAssetBasePage : ContractorBasePage
    {
        protected void ProcessRequest(string method)
        {
            // Stays null when MethodName is missing or matches no case, so the response body is
            // the JSON literal null.
            object vResult = null;
            string methodName = Request.Params["MethodName"];
            try
            {
                if (methodName != null)
                {
                    // Upper-casing makes the match case-insensitive, so "getShareAssetList"
                    // reaches the same handler as "GETSHAREASSETLIST".
                    switch (methodName.ToUpper())
                    {
                        case "GETSHAREWITHCUSTOMERS":
                            vResult = GetShareWithCustomers();
                            break;
                        case "SETSHAREWITHCUSTOMERS":
                            vResult = SetShareWithCustomers();
                            break;
                        case "GETASSETSHAREINFOS":
                            vResult = GetAssetShareInfos();
                            break;
                        case "GETSHAREASSETLIST":
                            vResult = GetShareAssetList();
                            break;
                        case "SAVESHAREASSET":
                            vResult = SaveShareAsset();
                            break;
                        case "UNSHAREASSET":
                            vResult = UnShareAsset();
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                // Only exceptions that escape a handler reach here; they are logged and rethrown,
                // so nothing below runs and no JSON is written.
                SystemParams.WriteLog("error", "ShareAssetBasePage", exc.Message, exc.ToString());
                throw exc;
            }
            string vResultJSon = JsonConvert.SerializeObject(vResult);
            Response.Write(vResultJSon);
            // Ends the response so no further page output follows the JSON.
            Response.End();
        }

        /// <summary>
        /// Expects ClientData as a two-element JSON string array, [customerId, withParent flag],
        /// and returns the sharable customers sorted by name.
        /// </summary>
        private object GetShareWithCustomers()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if(session != null)
                {
                    string contentText = Request.Form["ClientData"];
                    // The posted value is HTML-encoded, so it is decoded before JSON parsing; for
                    // example &quot; becomes a double quote again.
                    contentText = HttpUtility.HtmlDecode(contentText);
                    string[] param = JsonConvert.DeserializeObject<string[]>(contentText);
                    // An array shorter than two elements makes this indexing throw, and the catch
                    // below turns that into the returned message string.
                    string customerId = param[0];
                    if (string.IsNullOrEmpty(customerId))
                        customerId = SystemParams.CompanyID;
                    bool withParent = Helper.IsTrue(param[1]);
                    var customers = CreateClient<ShareAssetsProvider>(customerId).GetSharableCustomers(customerId, withParent);
                    return customers.OrderBy(c => c.CustomerName).ToArray();
                }
                // Without a session the client gets an empty JSON array.
                return new MachineItem[0];
            }
            catch (Exception exc)
            {
                AddLog("ERROR", "ShareAssetBasePage.GetShareWithCustomers", exc.Message, exc.ToString());
                return exc.Message;
            }
        }

        /// <summary>
        /// Expects ClientData as [customerId, assetId] and returns that asset's share records
        /// converted to AssetShareItem.
        /// </summary>
        private object GetAssetShareInfos()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if(session != null)
                {
                    string contentText = Request.Form["ClientData"];
                    contentText = HttpUtility.HtmlDecode(contentText);
                    string[] param = JsonConvert.DeserializeObject<string[]>(contentText);
                    string customerId = param[0];
                    if (string.IsNullOrEmpty(customerId))
                        customerId = SystemParams.CompanyID;
                    long assetId = -1;
                    // When param[1] does not parse, TryParse sets assetId to 0, replacing the -1
                    // set above; for example "abc" queries asset 0.
                    long.TryParse( param[1], out assetId);
                    var infos = CreateClient<ShareAssetsProvider>(customerId).GetAssetShareInfos(customerId, assetId);
                    if (infos == null || infos.Length == 0)
                        return new AssetShareItem[0];
                    var rt = new List<AssetShareItem>();
                    foreach (var i in infos)
                    {
                        var si = new AssetShareItem();
                        // Each provider record is copied into an AssetShareItem so the serialized
                        // output also carries the formatted date strings.
                        Helper.CloneProperty(si, i);
                        rt.Add(si);
                    }
                    return rt.ToArray();
                }
                else
                    return new AssetShareItem[0];
            }
            catch (Exception exc)
            {
                AddLog("ERROR", "ShareAssetBasePage.GetAssetShareInfos", exc.Message, exc.ToString());
                return exc.Message;
            }
        }

        /// <summary>
        /// Expects ClientData as a ShareAssetQueryItem JSON object and returns matching assets as
        /// ShareAssetInfo sorted by VIN.
        /// </summary>
        private object GetShareAssetList()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string contentText = Request.Form["ClientData"];
                    contentText = HttpUtility.HtmlDecode(contentText);
                    ShareAssetQueryItem param = JsonConvert.DeserializeObject<ShareAssetQueryItem>(contentText);
                    if (string.IsNullOrEmpty(param.CustomerId) )
                        param.CustomerId = SystemParams.CompanyID;
                    var infos = CreateClient<ShareAssetsProvider>(param.CustomerId).GetShareAssetList(param.CustomerId, param.Shared, param.OnRoad, param.IncludeHidden, param.Filter);
                    var assetInfos = new List<ShareAssetInfo>();
                    foreach(var info in infos)
                    {
                        ShareAssetInfo item = new ShareAssetInfo();
                        Helper.CloneProperty(item, info);
                        // Flattens the nested share details onto the item so the client reads
                        // ChildId, ChildName and the dates as top-level fields; assets without
                        // ShareInfo keep them null.
                        if (item.ShareInfo!=null)
                        {
                            item.ChildId = item.ShareInfo.ChildId;
                            item.ChildName = item.ShareInfo.ChildName;
                            item.StartDate = item.ShareInfo.StartDate;
                            item.ExpectedRetrievalDate = item.ShareInfo.ExpectedRetrievalDate;
                            item.RetrievalDate = item.ShareInfo.RetrievalDate;
                        }
                        assetInfos.Add(item);
                    }
                    return assetInfos.OrderBy(a => a.VIN).ToArray();
                }
                else
                    return new ShareAssetItem[0];
            }
            catch (Exception exc)
            {
                AddLog("ERROR", "ShareAssetBasePage.GetShareAssetList", exc.Message, exc.ToString());
                return exc.Message;
            }
        }

        /// <summary>
        /// Shares each asset in SharedIds with the customer in SharedWith. It returns one entry per
        /// id: null on success, or the error message on failure.
        /// </summary>
        private object SaveShareAsset()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string contentText = Request.Form["ClientData"];
                    contentText = HttpUtility.HtmlDecode(contentText);
                    SaveShareAssetParam param = JsonConvert.DeserializeObject<SaveShareAssetParam>(contentText);
                    if (string.IsNullOrEmpty(param.CustomerId))
                        param.CustomerId = SystemParams.CompanyID;  
                    DateTime tmpDate;
                    // An EndDate that does not parse, including an empty one, leaves the expected
                    // retrieval date null.
                    DateTime? expected = DateTime.TryParse(param.EndDate, out tmpDate)? tmpDate:(DateTime?)null;

                    var provider = CreateClient<ShareAssetsProvider>(param.CustomerId);
                    // Parallel to SharedIds; for ids [5, 8] where only 8 fails, the result is
                    // [null, "message"].
                    var results = new string[param.SharedIds.Length];
                    var tasks = new Task[param.SharedIds.Length];
                    for (int i = 0; i < tasks.Length; i++)
                    {
                        // Copies the loop index and id into locals so each lambda captures its own
                        // values rather than a loop variable that has moved on.
                        int index = i;
                        var id = param.SharedIds[i];
                        // One task per asset runs concurrently, all using the same provider
                        // instance and each writing only its own results slot.
                        tasks[i] = Task.Run(() => {
                            try
                            {
                                provider.SetShareAsset(param.CustomerId, new AssetShareInfo()
                                {
                                    ChildId = param.SharedWith,
                                    AssetId = id,
                                    ExpectedRetrievalDate = expected,
                                    HideAssetOnThisSite = param.HideAsset
                                });
                            }
                            catch (Exception exc)
                            {
                                results[index] = exc.Message;
                            }
                        });
                    }
                    // Blocks until every task finishes. Each task catches its own exceptions, so
                    // provider failures come back in results rather than being thrown from
                    // WaitAll.
                    System.Threading.Tasks.Task.WaitAll(tasks);
                    return results;
                }
                // Without a session the response is JSON null.
                return null;
            }
            catch (Exception exc)
            {
                AddLog("ERROR", "ShareAssetBasePage.SaveShareAsset", exc.Message, exc.ToString());
                return exc.Message;
            }

        }

        /// <summary>
        /// Removes sharing for each asset in SharedIds, using the same concurrent pattern and
        /// per-id results array as SaveShareAsset. Only CustomerId and SharedIds are read from the
        /// parameters.
        /// </summary>
        private object UnShareAsset()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string contentText = Request.Form["ClientData"];
                    contentText = HttpUtility.HtmlDecode(contentText);
                    SaveShareAssetParam param = JsonConvert.DeserializeObject<SaveShareAssetParam>(contentText);
                    if (string.IsNullOrEmpty(param.CustomerId))
                        param.CustomerId = SystemParams.CompanyID;

                    var provider = CreateClient<ShareAssetsProvider>(param.CustomerId);
                    var results = new string[param.SharedIds.Length];
                    var tasks = new Task[param.SharedIds.Length];
                    for (int i = 0; i < tasks.Length; i++)
                    {
                        int index = i;
                        var id = param.SharedIds[i];
                        tasks[i] = Task.Run(() => {
                            try
                            {
                                provider.UnShareAsset(param.CustomerId, id);
                            }
                            catch (Exception exc)
                            {
                                // Failures land at the asset's own index; successful ids keep a
                                // null entry.
                                results[index] = exc.Message;
                            }
                        });
                    }
                    System.Threading.Tasks.Task.WaitAll(tasks);
                    return results;
                }
                return null;
            }
            catch (Exception exc)
            {
                AddLog("ERROR", "ShareAssetBasePage.UnShareAsset", exc.Message, exc.ToString());
                return exc.Message;
            }

        }

        /// <summary>
        /// Expects ClientData as [customerId, addedJson, removedJson], where the last two are JSON
        /// arrays encoded as strings, for example ["", "[\"A\"]", "[]"].
        /// </summary>
        private object SetShareWithCustomers()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string contentText = Request.Form["ClientData"];
                    contentText = HttpUtility.HtmlDecode(contentText);
                    string[] param = JsonConvert.DeserializeObject<string[]>(contentText);
                    string customerId = param[0];
                    if (string.IsNullOrEmpty(customerId))
                        customerId = SystemParams.CompanyID;
                    var added = JsonConvert.DeserializeObject<string[]>(param[1]);
                    var removed = JsonConvert.DeserializeObject<string[]>(param[2]);
                    ShareAssetsProvider shareProvider = CreateClient<ShareAssetsProvider>(customerId);
                    // Marks the added customers sharable first, then clears the removed ones, in
                    // two separate provider calls.
                    shareProvider.SetSharableCustomers(customerId, added, true);
                    shareProvider.SetSharableCustomers(customerId, removed, false);
                }
                // The empty string is returned both on success and when there is no session.
                return "";
            }
            catch (Exception exc)
            {
                AddLog("ERROR", "ShareAssetBasePage.SetShareWithCustomers", exc.Message, exc.ToString());
                return exc.Message;
            }
        }
    }

    /// <summary>
    /// Output row for the asset list. It adds the share fields flattened from ShareInfo plus
    /// display strings; each date string is empty when Helper.IsNullDateTime reports the date as
    /// null, and otherwise the short date in the current culture.
    /// </summary>
    internal class ShareAssetInfo: ShareAssetItem
    {
        public string ChildId { get; set; }

        public string ChildName { get; set; }

        public DateTime? StartDate { get; set; }
        public DateTime? ExpectedRetrievalDate { get; set; }
        public DateTime? RetrievalDate { get; set; }

        public string StartDateStr { get { return Helper.IsNullDateTime(StartDate) ? "" : StartDate.Value.ToShortDateString(); } }

        public string ExpectedRetrievalDateStr { get { return Helper.IsNullDateTime(ExpectedRetrievalDate) ? "" : ExpectedRetrievalDate.Value.ToShortDateString(); } }

        public string RetrievalDateStr { get { return Helper.IsNullDateTime(RetrievalDate) ? "" : RetrievalDate.Value.ToShortDateString(); } }

        /// <summary>
        /// EngineHours is nullable, so a missing value is reported as 0.
        /// </summary>
        public double EngineHoursValue { get =>EngineHours==null?0: EngineHours.Value; }
    }
    /// <summary>
    /// Adds the same empty-or-short-date string forms to the provider's AssetShareInfo so they
    /// appear in the JSON sent to the client.
    /// </summary>
    internal class AssetShareItem : AssetShareInfo
    {
        public string StartDateStr { get { return Helper.IsNullDateTime(StartDate) ? "" : StartDate.Value.ToShortDateString(); } }

        public string ExpectedRetrievalDateStr { get { return Helper.IsNullDateTime(ExpectedRetrievalDate) ? "" : ExpectedRetrievalDate.Value.ToShortDateString(); } }

        public string RetrievalDateStr { get { return Helper.IsNullDateTime(RetrievalDate) ? "" : RetrievalDate.Value.ToShortDateString(); } }
    }

    /// <summary>
    /// Query arguments for GetShareAssetList. Shared and OnRoad are passed to the provider
    /// unchanged, and an empty CustomerId is replaced by SystemParams.CompanyID.
    /// </summary>
    internal class ShareAssetQueryItem
    {
        public string CustomerId { get; set; }
        public int Shared { get; set; }
        public int OnRoad { get; set; }
        public bool IncludeHidden { get; set; }
        public string Filter { get; set; }
    }

    /// <summary>
    /// Arguments shared by SaveShareAsset and UnShareAsset. A missing SharedIds array makes the
    /// handlers throw at its Length, which their catch returns as a message.
    /// </summary>
    internal class SaveShareAssetParam
    {
        public string CustomerId { get; set; }
        public long[] SharedIds { get; set; }
        public string SharedWith { get; set; }

        /// <summary>
        /// Free text parsed with DateTime.TryParse; unparseable values mean no expected retrieval
        /// date.
        /// </summary>
        public string EndDate { get; set; }
        public bool HideAsset { get; set; }
    }
}
