using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Zenlanix.Data;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.ServiceModel;
using WeltaVex.Contractor.Machines;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;

namespace WeltaVex.Contractor.Site
{
    public partial class MachineDeviceBasePage : ContractorBasePage
    {
        /// <summary>机械设备租赁信息</summary>
        /// <remarks>
        /// 方法参数：
        ///     string[]: 客户公司ID, 机械设备IID
        /// </remarks>
        private object SearchRentalsByAsset()
        {
            // Every handler in this class runs inside a try and returns the exception's message
            // string instead of throwing, so the caller gets either the data or an error text as
            // the same object result.
            try {
                // Without a login session nothing is looked up, and an empty rental array is
                // returned instead.
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null) {
                    string parameter = Request.Params["ClientData"];
                    // ClientData is a JSON string array: index 0 is the customer company id and
                    // index 1 is the asset IID. A shorter array throws when indexed, and that
                    // error comes back as the message text.
                    string[] args = JsonConvert.DeserializeObject<string[]>(parameter);
                    string companyid = args[0];
                    // TryParse leaves iid at 0 when args[1] is not a valid long. For example,
                    // "abc" gives 0, so the query is sent with IID 0 instead of failing.
                    long iid = 0; long.TryParse(args[1], out iid);
                    // An empty company id falls back to the site's own company. On a dealer site
                    // that can still be blank, and the next line then returns an empty list
                    // without calling the service.
                    if (string.IsNullOrEmpty(companyid))
                        companyid = SystemParams.CompanyID;
                    if (string.IsNullOrWhiteSpace(companyid) && SystemParams.IsDealer) return new MachineRentalInfo[0];

                    var client = CreateClient<AssetQueryClient>(companyid);
                    var rentals = client.SearchRentalsByAsset(companyid, iid, loginSession.User.UID);
                    if (rentals == null) return new MachineRentalInfo[0];
                    // Sorting newest rental date first matters for the selection below: when
                    // several rentals overlap the present, FirstOrDefault picks the one that
                    // started most recently.
                    rentals = rentals.OrderByDescending(m => m.RentalDate).ToArray();
                    List<MachineRentalInfo> items = new List<MachineRentalInfo>();
                    foreach(var item in rentals) {
                        var rental = new MachineRentalInfo();
                        // CloneProperty fills the matching properties. RentalRate is then assigned
                        // with an explicit decimal cast because the service item carries it as a
                        // different numeric type.
                        Helper.CloneProperty(rental, item);
                        rental.RentalRate = (decimal)item.RentalRate;
                        items.Add(rental);
                    }

                    // The list is never null at this point. The count check only skips the
                    // selection step when the service returned no rentals.
                    if(items!=null && items.Count > 0) {
                        DateTime nowdate = DateTime.Now;
                        // A rental is current if it started at or before now and today's date is
                        // not past its return date. It falls back to the projected return date and
                        // treats a missing date as open-ended. For example, at day D 14:00, a
                        // rental returning at D 00:00 still matches, because only the date part of
                        // now is compared.
                        MachineRentalInfo rental = items.FirstOrDefault(m => m.RentalDate <= nowdate && (nowdate.Date <= (m.ReturnDate ?? m.ProjectReturnDate ?? DateTime.MaxValue)));
                        if (rental == null)
                            rental = items.Where(m => m.RentalDate >= nowdate.Date).OrderBy(m => m.RentalDate).FirstOrDefault();
                        // As a last resort the first item is taken, which is the latest rental
                        // after the descending sort. So exactly one item is flagged Selected
                        // whenever the list has entries.
                        if (rental == null) rental = items[0];
                        rental.Selected = true;
                    }
                    
                    // The list is re-sorted ascending by rental date for display. The Selected
                    // flag stays on the chosen item wherever it ends up, and the ordering is
                    // deferred until the result is enumerated.
                    return items==null ? new MachineRentalInfo[0] : (object)items.OrderBy(m => m.RentalDate);
                } else {
                    return new MachineRentalInfo[0];
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        //机械设备租赁更换历史
        private object SearchRentalChangeHistory()
        {
            try {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null) {
                    // Here ClientData is not JSON but fields joined by the 'ª' character, each
                    // HTML-decoded: company, start date, end date, customer project id, project id
                    // and asset IID. Fewer than six fields throws, and the error comes back as the
                    // message text.
                    string[] clientdata = Request.Form["ClientData"].Split('ª');
                    string companyid = HttpUtility.HtmlDecode(clientdata[0]);
                    string startdatetime = HttpUtility.HtmlDecode(clientdata[1]);
                    string enddatetime = HttpUtility.HtmlDecode(clientdata[2]);
                    string custprojid = HttpUtility.HtmlDecode(clientdata[3]);
                    string projectid = HttpUtility.HtmlDecode(clientdata[4]);
                    string iid = HttpUtility.HtmlDecode(clientdata[5]);
                    if (string.IsNullOrEmpty(companyid))
                        companyid = SystemParams.CompanyID;
                    // A dealer site with no company to query returns an empty history instead of
                    // calling the service.
                    if (string.IsNullOrWhiteSpace(companyid) && SystemParams.IsDealer) return new RentalChangeHistoryInfo[0];

                    var client = CreateClient<AssetQueryClient>(companyid);
                    // Unlike TryParse, Convert.ToInt64 throws on a non-numeric or empty IID, so
                    // such input ends in the catch block and its message.
                    var eventitems = client.GetAssetRentalChangeHistory(companyid, System.Convert.ToInt64(iid));

                    if (eventitems == null) return new RentalChangeHistoryInfo[0];

                    var items = new List<RentalChangeHistoryInfo>();
                    foreach (var item in eventitems)
                    {                        
                        var eitem = new RentalChangeHistoryInfo();
                        Helper.CloneProperty(eitem, item);
                        // The rate is copied separately with a decimal cast, matching the
                        // conversion used for the rental list above.
                        eitem.RentalRate = (decimal)item.RentalRate;
                        items.Add(eitem);
                    }

                    ////开始时间
                    if (!string.IsNullOrWhiteSpace(startdatetime))
                    {
                        // The start bound is inclusive and compared against RentalDate at the
                        // exact parsed time. The text is parsed with the server's current culture.
                        DateTime startdate = System.Convert.ToDateTime(startdatetime);
                        items = items.Where(m => m.RentalDate >= startdate).ToList();
                    }
                    ////结束时间
                    if (!string.IsNullOrWhiteSpace(enddatetime))
                    {
                        // The end bound is widened to cover its whole day: a date parsed as D
                        // 00:00 becomes D+1 00:00 minus one second, which is D 23:59:59. Rentals
                        // dated any time on day D are therefore kept.
                        DateTime enddate = System.Convert.ToDateTime(enddatetime).AddDays(1).AddSeconds(-1);
                        items = items.Where(m => m.RentalDate <= enddate).ToList();
                    }

                    // Both filters test RentalDate, but the output is ordered by LastUpdateDate,
                    // so the history reads oldest change first.
                    return items.OrderBy(m => m.LastUpdateDate);

                } else {
                    return new MachineRentalInfo[0];
                }
            } catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object GetRentalInfo() {
            try {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null) {
                    // ClientData holds two 'ª'-separated, HTML-decoded fields: company id and
                    // rental id.
                    string[] clientdata = Request.Form["ClientData"].Split('ª');
                    string companyid = HttpUtility.HtmlDecode(clientdata[0]);                    
                    string rentalid = HttpUtility.HtmlDecode(clientdata[1]);
                    if (string.IsNullOrEmpty(companyid))
                        companyid = SystemParams.CompanyID;
                    // A dealer site without a company id gets an empty array back and no service
                    // call is made.
                    if (string.IsNullOrWhiteSpace(companyid) && SystemParams.IsDealer) return new MachineRentalInfo[0];

                    var client = CreateClient<AssetQueryClient>(companyid);
                    // The rental id is parsed with Convert.ToInt64, so a non-numeric id throws
                    // before the service is called.
                    var item = client.GetAssetRentalInfo(companyid, Convert.ToInt64(rentalid));
                    var info = new MachineRentalInfo();
                    Helper.CloneProperty(info, item);
                    // The rate is converted to decimal explicitly after the property copy, as in
                    // the list handlers.
                    info.RentalRate = (decimal)item.RentalRate;
                    return info;
                } else {
                    return new MachineRentalInfo();
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        private object SaveRental() {
            try {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null) {
                    // ClientData holds the company id and a JSON-serialized MachineRentalInfo,
                    // separated by 'ª'.
                    string[] clientdata = Request.Form["ClientData"].Split('ª');
                    string companyid = HttpUtility.HtmlDecode(clientdata[0]);
                    string
                        item = HttpUtility.HtmlDecode(clientdata[1]);
                    MachineRentalInfo rental = JsonConvert.DeserializeObject<MachineRentalInfo>(item);
                    if (string.IsNullOrEmpty(companyid)) companyid = SystemParams.CompanyID;
                    var data = new AssetRentalInfo();
                    Helper.CloneProperty(data, rental);
                    // This is the reverse of the read path: the decimal rate from the page is cast
                    // to double for the service's AssetRentalInfo.
                    data.RentalRate = (double)rental.RentalRate;
                    // Whatever SaveAssetRental returns is handed back to the caller unchanged.
                    return CreateClient<AssetQueryClient>(companyid).SaveAssetRental(companyid, data, loginSession.User.UID);
                } else {
                    return "Failed";
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        private object DeleteRental() {
            try {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null) {
                    // ClientData holds the company id and the rental id, separated by 'ª'.
                    string[] clientdata = Request.Form["ClientData"].Split('ª');
                    string companyid = HttpUtility.HtmlDecode(clientdata[0]); ;
                    string
                        id = HttpUtility.HtmlDecode(clientdata[1]);
                    // The id is parsed before any service call, so a non-numeric id throws and
                    // nothing is deleted.
                    long rentalid = Convert.ToInt64(id);
                    // On a non-dealer site the company id sent by the page is always replaced with
                    // the site's own company. Only dealers target the company they send, and a
                    // blank one from a dealer is passed through as-is.
                    if (!SystemParams.IsDealer) companyid = SystemParams.CompanyID;
                    CreateClient<AssetQueryClient>(companyid).DeleteAssetRental(companyid, rentalid, loginSession.User.UID);
                    // "OK" is returned only when DeleteAssetRental completes without throwing.
                    return "OK";
                } else {
                    return "Failed";
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }
        #region GPS设备管理
        /// <summary>机械设备一览</summary>
        /// <remarks>
        /// 方法参数：
        ///     string[]: 客户公司ID 机械设备关键词
        /// </remarks>
        private object GetSelectMachinesByRental() {
            try {
                var session = GetCurrentLoginSession();
                if (session != null) {

                    // In this handler ClientData is a bare HTML-encoded company id, not an array.
                    string companyid = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    FISqlConnection db = null;
                    if (SystemParams.IsDealer) {
                        string connetionstring = SystemParams.GetDbStringByCompany(companyid);
                        db = new FISqlConnection(connetionstring);
                    }
                    
                    // The machine list is requested with the session id, user UID, an empty
                    // keyword and the company id.
                    var items = MachineManagement.GetSelectMachinesByRental(session.SessionID, session.User.UID, "", companyid);
                    if (items == null) return new MachineItem[0];

                    // Hidden machines are dropped, and the rest are ordered by display name for
                    // the selector.
                    return items.Where(m => !m.Hide).OrderBy(m => m.DisplayName).ToArray();
                } else {
                    return new MachineItem[0];
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }


        private object SaveGPSDevice() {
            try {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null) {
                    // The add permission is checked against the site's own company, not the
                    // device's contractor. Without the permission an empty string is returned and
                    // nothing is saved.
                    if (!CheckRight(SystemParams.CompanyID, (int)ModuleImplementationID.DeviceManagement, Zenlanix.Fleet.Services.User.Permissions.add))
                        return "";

                    string clientdata = Request.Form["ClientData"];
                    string queryStrItem = HttpUtility.HtmlDecode(clientdata);
                    // ClientData is a single HTML-encoded JSON DeviceItem.
                    DeviceItem item=JsonConvert.DeserializeObject<DeviceItem>(queryStrItem);
                    // A blank ContractorID defaults to the site company. That id then selects the
                    // client and is passed to every device call below.
                    if (string.IsNullOrWhiteSpace(item.ContractorID))
                        item.ContractorID = SystemParams.CompanyID;

                    var info = new Zenlanix.Fleet.Services.Device.DeviceInfo();
                    Helper.CloneProperty(info, item);
                    var client = CreateClient<Zenlanix.Fleet.Services.Device.DeviceProvider>(item.ContractorID);
                    // A negative Id marks a new device. AddNewDevice's return value replaces info,
                    // so the Id assigned by the service is used by the pairing calls; an existing
                    // device is updated in place.
                    if (info.Id < 0)
                    {
                        info = client.AddNewDevice(item.ContractorID, info);
                    }
                    else
                        client.UpdateDevice(item.ContractorID, info);

                    var paired = new Zenlanix.Fleet.Services.Device.DevicePairingInfo()
                    {
                        Notes = item.Notes
                    };
                    // Only dealer users may set the installer name and the installation flag. For
                    // any other user the flag is forced to false and the installer is left unset.
                    if (loginSession.User.UserType == Zenlanix.Fleet.Services.User.UserTypes.Dealer) {
                        paired.InstallerName = item.Installer;
                        paired.FIInstalltion = item.FIInstalltion;
                    } else {
                        paired.FIInstalltion = false;
                    }
                    long assetid = 0;
                    // A paired asset with a positive Id pairs the device to it. Anything else
                    // unpairs the device, so after each save the pairing matches what the form
                    // sent.
                    if (item.PairedAsset != null && item.PairedAsset.Id > 0)
                        assetid = client.PairAsset(item.ContractorID, info.Id, item.PairedAsset.Id, paired);
                    else
                        client.UnPairAsset(item.ContractorID, info.Id, "");

                    // The result is the pair [device id, asset id]. The asset id stays 0 when the
                    // device was unpaired; otherwise it is what PairAsset returned.
                    return new string[] { info.Id.ToString(), assetid.ToString() };
                } else {
                    return "Failed";
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        private object GetGPSDevices() {
            try {
                var login = GetCurrentLoginSession();
                if (login != null) {
                    string clientdata = Request.Params["ClientData"];
                    // ClientData is a JSON array: index 0 is the company id and index 1 is a
                    // serial-number filter. Only the filter is HTML-decoded.
                    string[] data = JsonConvert.DeserializeObject<string[]>(clientdata);
                    string companyid = data[0];
                    if (string.IsNullOrEmpty(companyid)) companyid = SystemParams.CompanyID;
                    string sn = HttpUtility.HtmlDecode(data[1]);

                    var devices = CreateClient<Zenlanix.Fleet.Services.Device.DeviceProvider>(companyid).GetDevices(companyid, sn);
                    // A null device list from the service becomes an empty array.
                    if (devices == null) return new DeviceItem[0];

                    List<DeviceItem> items = new List<DeviceItem>();
                    foreach(var device in devices) {
                        var item = new DeviceItem();
                        Helper.CloneProperty(item, device);
						// The paired asset is converted separately into a PairedAssetItem, and
						// only when the device has one.
						if (device.PairedAsset != null)
						{
							item.PairedAsset = new PairedAssetItem();
							Helper.CloneProperty(item.PairedAsset, device.PairedAsset);
						}
						items.Add(item);
                    }
                    return items.ToArray();
                } else {
                    return new DeviceItem[0];
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>修改GPS设备的承包商</summary>
        /// <remarks>
        /// 方法参数：
        ///     string[]: 设备ID 设备SN号 修改的目标承包商
        /// </remarks>
        private object ChangeGPSContractor()
        {
            try
            {
                // This handler checks for a current user rather than a login session.
                var user = GetCurrentUser();
                if (user != null)
                {
                    string clientdata = Request.Params["ClientData"];
                    string[] data = JsonConvert.DeserializeObject<string[]>(clientdata);
                    long iid = -1;
                    // TryParse sets iid to 0 when the text is not a number, so the initial -1
                    // never reaches the service.
                    long.TryParse(data[0], out iid);
                    string sn = data[1];
                    // The third element is passed on unchanged after HTML decoding and may be
                    // either a contractor id or a name.
                    string ctIdOrName = HttpUtility.HtmlDecode(data[2]);

                    // The client is created with no company id, unlike the per-company device
                    // handlers.
                    var client = CreateClient<Zenlanix.Fleet.Services.Device.DeviceProvider>(null);
                    client.ChangeDeviceContractor(iid, sn, ctIdOrName);
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>信号源清单</summary>
        private object GetGPSSources()
        {
            try
            {
                var client = GetCurrentLoginSession();
                if (client != null)
                {
                    // The static DEVICESES list is returned directly from DeviceInfo.
                    return Zenlanix.Fleet.Services.Device.DeviceInfo.DEVICESES;
                }
                else
                {
                    // Without a session the result is a single default KeyValuePair with null key
                    // and value, not an empty collection.
                    return new KeyValuePair<string, string>();
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>获取烙印类型</summary>
        private object GetNimbelingTypes()
        {
            try
            {
                var client = GetCurrentLoginSession();
                if (client != null)
                {
                    // The static NimbelingTypes list is returned as-is; the no-session branch
                    // below returns the same default pair as GetGPSSources.
                    return Zenlanix.Fleet.Services.Device.DeviceInfo.NimbelingTypes;
                }
                else
                {
                    return new KeyValuePair<string, string>();
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>GPS设备的comment</summary>
        /// <remarks>
        /// 方法参数：
        ///     string[]: 客户公司ID 设备IID
        /// </remarks>
        private object GetDeviceComments() {
            try {
                var session = GetCurrentLoginSession();
                if (session != null) {
                    // Here the whole ClientData string is HTML-decoded before JSON parsing,
                    // whereas GetGPSDevices decodes only its serial field.
                    string clientdata = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    string[] data = JsonConvert.DeserializeObject<string[]>(clientdata);
                    string companyid = data[0];
                    if (string.IsNullOrEmpty(companyid)) companyid = SystemParams.CompanyID;
                    // A non-numeric device IID becomes 0 through TryParse.
                    long iid = 0; long.TryParse(data[1], out iid);

                    var comments = CreateClient<Zenlanix.Fleet.Services.Device.DeviceProvider>(companyid).GetDeviceComments(companyid, iid);

                    List<CommentItem> citems = new List<CommentItem>();
                    // Each service comment is copied into a CommentItem, keeping the order the
                    // service returned.
                    foreach(var comment in comments) {
                        var item = new CommentItem();
                        Helper.CloneProperty(item, comment);
                        citems.Add(item);
                    }

                    return citems.ToArray();
                } else {
                    return new CommentItem[0];
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>GPS设备的comment</summary>
        /// <remarks>
        /// 方法参数：
        ///     string[]: 客户公司ID 设备IID,评论的内容
        /// </remarks>
        private object AddDeviceComment() {
            try {
                // The current user is needed because its IID is recorded as the comment author.
                var user = GetCurrentUser();
                if (user != null) {
                    string clientdata =  HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    string[] data = JsonConvert.DeserializeObject<string[]>(clientdata);
                    string companyid = data[0];
                    if (string.IsNullOrEmpty(companyid)) companyid = SystemParams.CompanyID;
                    long iid = 0; long.TryParse(data[1], out iid);
                    // The comment text is the third array element and arrives already HTML-decoded
                    // along with the rest of the payload.
                    string comment = data[2];

                    // The comment is submitted to the provider for the resolved company, with the
                    // device IID and the author's IID.
                    CreateClient<Zenlanix.Fleet.Services.Device.DeviceProvider>(companyid).SubmitDeviceComment(companyid, user.IID, iid, comment);
                }
                return "";
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>GPS设备的安装记录</summary>
        /// <remarks>
        /// 方法参数：
        ///     string[]: 客户公司ID 设备IID
        /// </remarks>
        private object GetDeviceInstallationNotes() {
            try {
                var session = GetCurrentLoginSession();
                if (session != null) {
                    string clientdata = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    string[] data = JsonConvert.DeserializeObject<string[]>(clientdata);
                    string companyid = data[0];
                    if (string.IsNullOrEmpty(companyid)) companyid = SystemParams.CompanyID;
                    long iid = 0; long.TryParse(data[1], out iid);

                    // The notes are read through the device provider of the resolved company,
                    // keyed by the parsed device IID.
                    var comments = CreateClient<Zenlanix.Fleet.Services.Device.DeviceProvider>(companyid).GetDeviceInstallNotes(companyid, iid);

                    List<InstallNotesItemC> citems = new List<InstallNotesItemC>();
                    foreach (var comment in comments) {
                        var item = new InstallNotesItemC();
                        Helper.CloneProperty(item, comment);
                        citems.Add(item);
                    }

                    // The notes are returned as InstallNotesItemC copies in the service's order.
                    return citems.ToArray();
                } else {
                    return new CommentItem[0];
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>GPS设备的安装记录</summary>
        /// <remarks>
        /// 方法参数：
        ///     string[]: 客户公司ID 设备IID,评论的内容
        /// </remarks>
        private object AddInstallationNotes() {
            try {
                var user = GetCurrentUser();
                if (user != null) {
                    string clientdata =  HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    string[] data = JsonConvert.DeserializeObject<string[]>(clientdata);
                    string companyid = data[0];
                    if (string.IsNullOrEmpty(companyid)) companyid = SystemParams.CompanyID;
                    // A non-numeric device IID becomes 0 through TryParse.
                    long iid = 0; long.TryParse(data[1], out iid);
                    string comment = data[2];
                    // Each uploaded file becomes a (file name, bytes) pair through
                    // ConvertFile2bytes. With no files, an empty array is sent.
                    List<Tuple<string, byte[]>> attaches = new List<Tuple<string, byte[]>>();
                    byte[] filedata = null;
                    if (Request.Files.Count > 0)
                    {
                        for (int i = 0; i < Request.Files.Count; i++)
                        {
                            HttpPostedFile file = Request.Files[i];
                            filedata = ConvertFile2bytes(file);
                            Tuple<string, byte[]> attach = new Tuple<string, byte[]>(file.FileName, filedata);
                            attaches.Add(attach);
                        }
                    }
                    
                    // The note is stored with the author's IID and the current time converted to
                    // UTC.
                    CreateClient<Zenlanix.Fleet.Services.Device.DeviceProvider>(companyid).AddInstallNotes(
                        companyid, iid, -1, comment, attaches.ToArray(), user.IID, DateTime.Now.ToUniversalTime());
                }
                return "OK";
            } catch (Exception ex) {
                return ex.Message;
            }
        }
        #endregion

        /// <summary>客户公司一览</summary>
        /// <remarks>
        /// 方法参数：
        ///     可以空值
        /// </remarks>
        private object GetContractors() {
            try {
                var session = GetCurrentLoginSession();
                if (session != null) {
                    string clientdata = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    var client = CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>(null);
                    // The contractors are looked up for the site's own company; the ClientData
                    // read above has no effect on the query.
                    var items = client.GetContractors(SystemParams.CompanyID);
                    var prodts = new List<StringKeyValue>();
                    foreach(var item in items) {
                        var prodt = new StringKeyValue();
                        prodt.Key = item.ID;
                        prodt.Value = item.Name;
                        prodts.Add(prodt);
                    }
                    // Each contractor becomes a key/value pair of ID and Name, sorted by name for
                    // display.
                    return prodts.OrderBy(m => m.Value).ToArray();

                } else {
                    return new StringKeyValue[0];
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>机械设备类型一览</summary>
        private object GetMachineTypes() {
            try {
                var session = GetCurrentLoginSession();
                if (session != null) {
                    // The asset types are requested for the site's own company through a client
                    // created without a company id.
                    var types = CreateClient<Zenlanix.Fleet.Services.Asset.AssetClassProvider>(null).GetAssetTypes(SystemParams.CompanyID);
                    // Sorting happens before mapping, so the key/value list keeps the alphabetical
                    // order.
                    types = types.OrderBy(t => t.Name).ToArray();
                    var items=new List<StringKeyValue>();
                    foreach(var type in types) {
                        var item = new StringKeyValue();
                        // The numeric type ID is turned into a string key so that contractors and
                        // types share the same StringKeyValue shape.
                        item.Key = type.ID.ToString();
                        item.Value = type.Name;
                        items.Add(item);
                    }

                    return items.ToArray();
                } else {
                    return new StringKeyValue[0];
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        

        /// <summary>客户公司一览</summary>
        /// <remarks>
        /// 方法参数：
        ///     可以空值
        /// </remarks>
        private object GetContractorsByUser()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    // The helper returns only the contractors this user may access. A null result
                    // means the user has no explicit grants.
                    var allcontrs = GetCompanyIDByUserIID(session.User.UID);

                    // Both a null and an empty result give the page an empty array.
                    if (allcontrs == null || allcontrs.Count() == 0)
                        return new StringKeyValue[0];

                    var prodts = new List<StringKeyValue>();
                    foreach (var item in allcontrs)
                    {
                        var prodt = new StringKeyValue();
                        prodt.Key = item.ID;
                        prodt.Value = item.Name;
                        prodts.Add(prodt);
                    }
                    // The list is re-sorted by contractor name, so the order from the access list
                    // is not kept.
                    return prodts.OrderBy(m => m.Value).ToArray();

                }
                else
                {
                    return new StringKeyValue[0];
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// The result intersects the site company's contractors with the contractor ids the access
        /// list grants the user. For example, contractors {A, B, C} and granted ids ["C", "", "X",
        /// "A"] give [C, A]. The blank id is skipped, X has no match and is dropped, and the order
        /// follows the grant list. A repeated id would appear twice.
        /// </summary>
        private Zenlanix.Fleet.Services.Customer.CustomerInfo[] GetCompanyIDByUserIID(string useriid)
        {
            var client = CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>(null);
            var allcontrs = client.GetContractors(SystemParams.CompanyID);
            // The access list is queried by the user's UID.
            string[] companyids = Acl.GetUserAvailableContractors(useriid);
            if (companyids != null && companyids.Length > 0)
            {
                var lstcont = new List<Zenlanix.Fleet.Services.Customer.CustomerInfo>();
                foreach(var id in companyids) {
                    if (string.IsNullOrWhiteSpace(id)) continue;
                    var c1 = allcontrs.FirstOrDefault(m => m.ID == id);
                    if (c1 != null) lstcont.Add(c1);
                }
                return lstcont.ToArray();
            }
            // Null is returned when the access list is null or empty; the caller treats this the
            // same as no contractors.
            return null;
        }
    }
}
