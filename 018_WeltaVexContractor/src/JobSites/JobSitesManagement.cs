/*
 * Job site helpers over the database and fleet services: a background refresh of a site's assets,
 * saving which machines belong to a site, turning a job site row into a view item, listing machine
 * types, and reading a boundary polygon from an uploaded shape file. AddMachinesToJobSite runs all
 * its JOBSITEMACHINES changes in one transaction committed at the end, while RefreshJobsiteAssets
 * hands its work to the thread pool and returns at once. The methods keep no shared mutable state
 * of their own.
 */
using Zenlanix.Fleet.Services.JobSite;
using Zenlanix.Data;
using Zenlanix.Fleet.Services.Asset;
using WeltaVex.Contractor.MapView;
using System;
using System.Data;
using System.Drawing;
using System.Threading;

namespace WeltaVex.Contractor.JobSites
{
    public class JobSitesManagement
    {
        /// <summary>
        /// Composite format with {0} before each column name, so one string.Format call puts the
        /// same prefix on every column, or an empty argument leaves the bare names.
        /// </summary>
        private const string MachineFields = "{0}MACHINEID,{0}MACHINENAME,{0}MAKEID,{0}MODELID,{0}TYPEID,{0}MACHINEICONID,{0}DEVICEID,{0}VIN,{0}MAKEYEAR,{0}NOTES,{0}STATUS,{0}CONTRACTORID,{0}DEALERID,{0}UID,{0}ADDEDON,{0}CUR_LONGITUDE,{0}CUR_LATITUDE,{0}LOCDATE_UTC,{0}ENGINEHOURS,{0}HOURSDATE_UTC,{0}DATASOURCE,{0}HIDE,{0}FUEL_CONSUMED,{0}FUEL_UNITS,{0}FUEL_DATE,{0}ODOMETER,{0}ODODATE_UTC,{0}ODOMETERUOM,{0}FUELCOST,{0}FUELCOSTUOM,{0}MACHINERATE,{0}WORKTYPE,{0}RETIREMENTHOURS,{0}RETIREMENTODO,{0}ALTITUDE,{0}ALTITUDEUNITS,{0}IDLEHOURSUTC,{0}IDLEHOURS,{0}LOADCOUNTUTC,{0}LOADCOUNT,{0}PAYLOADTOTALUTC,{0}PAYLOADTOTAL,{0}PAYLOADTOTALUNITS,{0}DEFREMAININGUTC,{0}DEFREMAINING,{0}FUELREMAININGUTC,{0}FUELREMAININGPERCENT,{0}MACHINENAME2,{0}ONROAD,{0}LEASESTART,{0}LEASEEND,{0}LEASEHOURS,{0}UNDERCARRIAGEHOURS,{0}ODOSTART2,{0}ISDELETED,{0}DELETEDDATE,{0}ODOSTART2DATASOURCE,{0}LOCDATASOURCE,{0}HOURSDATASOURCE,{0}FUELDATASOURCE,{0}AQUISITIONTYPE,{0}ICONFILENAME,{0}STARTINGENGINEHOURS,{0}DISTANCECALCBY,{0}TELEMATICSENABLED,{0}COSTCENTER,{0}EQCLASS,{0}DESCRIPTION";

        #region RefreshJobsiteAssets
        public static void RefreshJobsiteAssets(string sessionid, long jobsiteid)
        {
            // The caller neither waits nor learns of failure: the refresh runs on a pool thread,
            // and any exception, including one from creating the client, is discarded.
            ThreadPool.QueueUserWorkItem((state)=>
            {
                try
                {
                    JobSiteProvider client = FleetServiceClientHelper.CreateClient<JobSiteProvider>(sessionid);
                    client.RefreshAllJobSites(SystemParams.CompanyID, jobsiteid);
                }catch
                {
                }
            });
        }
        #endregion

        #region AddMachinesToJobsite

        /// <summary>
        /// 添加机身到工地
        /// </summary>
        public static void AddMachinesToJobSite(JobSiteViewItem jobsite)
        {
            if (jobsite != null)
            {
                string strIn = string.Empty;
                if ((jobsite.Machines !=null) && (jobsite.Machines.Length >0))
                {
                    // For asset ids 5 and 9 this gives " and MACHINEID not in(5,9)"; with no
                    // machines the filter stays empty, so every machine of the site is selected
                    // for removal.
                    string ids = string.Join(",", System.Linq.Enumerable.Select(jobsite.Machines, m => m.AssetId));
                    strIn = "  and MACHINEID not in(" + ids + ")";
                }
                using (var tran = new FISqlTransaction(SystemParams.DataDbConnectionString))
                {
                    //先删除未选择的机器
                    //删除之前查询相应的机器，调用机器解除工地的方法
                    DataTable dt = tran.GetDataTableBySQL("select MACHINEID from JOBSITEMACHINES where JOBSITEID={0} "+strIn, jobsite.ID);
                    // Removal runs before the additions, so it sees only the site's existing rows;
                    // each removed machine goes through the stored procedure with the current UTC
                    // time, four nulls and the reason "ManualRemove" rather than a plain delete.
                    foreach (DataRow dr in dt.Rows)
                    {
                        string m_id = FIDbAccess.GetFieldString(dr["MACHINEID"],"");
                        tran.ExecSQL("exec pro_removejobsitemachines {0},{1},{2},{3},{4},{5},{6},{7}", m_id, jobsite.ID, DateTime.Now.ToUniversalTime(),null,null,null,null, "ManualRemove");
                    }

                    //再增加选择的机器
                    if ((jobsite.Machines != null)&&(jobsite.Machines.Length >0))
                    {
                        foreach (JobSiteAssetItem m in jobsite.Machines)
                        {
                            // Done before the upsert so that, once committed, a machine marked on
                            // site has ONSITE=1 only in this site's JOBSITEMACHINES row.
                            if (m.OnSite)
                            {
                                //把一个机器从一个工地移到另一个工地时，之前对应工地所指定的机器现场/是否在现场功能自动取消
                                tran.ExecSQL("update JOBSITEMACHINES set ONSITE=0 where JOBSITEID!={0} and MACHINEID={1}", jobsite.ID, m.AssetId);
                            }
                            // An existing row for this site and machine only gets its ONSITE flag
                            // updated, keeping its VIN and ADDEDON; otherwise a row is inserted
                            // with the VIN and the current UTC time.
                            tran.ExecSQL(
                                "if exists(select 1 from JOBSITEMACHINES where JOBSITEID={0} and MACHINEID={1}) update JOBSITEMACHINES set ONSITE={3} where JOBSITEID={0} and MACHINEID = {1} else insert into JOBSITEMACHINES(JOBSITEID,MACHINEID,VIN,ADDEDON,ONSITE) values({0},{1},{2},getutcdate(),{3})"
                                , jobsite.ID, m.AssetId, m.VIN, m.OnSite ? 1 : 0);
                        }
                    }
                    tran.Commit();
                }
            }
        }

        #endregion

        #region ConvertToJobSiteViewItem

        /// <summary>
        /// Maps one job site row; numeric and date columns fall back to 0 or DateTime.MinValue when
        /// null, and a blank radius unit becomes "Mile".
        /// </summary>
        private static JobSiteViewItem ConvertToJobSiteViewItem(DataRow dr)
        {
            JobSiteViewItem jobsite = new JobSiteViewItem();
            long id = FIDbAccess.GetFieldInt(dr["JOBSITEID"], 0);
            jobsite.ID = FIDbAccess.GetFieldInt(dr["JOBSITEID"], 0);
            jobsite.Name = FIDbAccess.GetFieldString(dr["JOBSITENAME"]);
            jobsite.Latitude = FIDbAccess.GetFieldDouble(dr["LATITUDE"], 0);
            jobsite.Longitude = FIDbAccess.GetFieldDouble(dr["LONGITUDE"], 0);
            jobsite.Radius = FIDbAccess.GetFieldDouble(dr["RADIUS"], 0);
            jobsite.Radius_UOM = FIDbAccess.GetFieldString(dr["RADUIS_UOM"]);
            if (string.IsNullOrWhiteSpace(jobsite.Radius_UOM))
                jobsite.Radius_UOM = "Mile";
            jobsite.ContractorID = FIDbAccess.GetFieldString(dr["CONTRACTORID"]);
            jobsite.ColorString = FIDbAccess.GetFieldString(dr["COLOR"]);
            // Orange is kept when FromHtml throws on the COLOR text; the chosen color is then
            // split into its alpha, red, green and blue bytes.
            Color color = Color.Orange;
            try
            {
                color = ColorTranslator.FromHtml(jobsite.ColorString);
            }
            catch { };
            jobsite.Color = new IIColor { Alpha = color.A, Red = color.R, Green = color.G, Blue = color.B };
            jobsite.Notes = FIDbAccess.GetFieldString(dr["NOTES"]);
            jobsite.StartDate = FIDbAccess.GetFieldDateTime(dr["STARTDATE"], DateTime.MinValue);
            jobsite.EndDate = FIDbAccess.GetFieldDateTime(dr["ENDDATE"], DateTime.MinValue);

            string polygon = FIDbAccess.GetFieldString(dr["POLYGON"]);
            jobsite.Polygon = ConvertPolygonToPointItem(polygon);
            jobsite.BaseOnMachineID = FIDbAccess.GetFieldInt(dr["BASEONMACHINEID"], 0);
            // Only the value 1 counts as deleted; a deleted site keeps its ID, but its display
            // name gets the " - Deleted" suffix.
            jobsite.IsDeleted = FIDbAccess.GetFieldInt(dr["ISDELETED"], 0) == 1? true: false;
            if (jobsite.IsDeleted)
                jobsite.Name = jobsite.Name + " - Deleted";
            return jobsite;
        }

        /// <summary>
        /// 将传进来的划分多边形转换为点的array
        /// note: format of polygon should be like this: 
        /// latitude1,longitude1;latitude2,longitude2
        /// </summary>
        static PostionItem[] ConvertPolygonToPointItem(string polygon)
        {
            // Blank text gives null rather than an empty array; "40.1,-88.2;40.3,-88.0" becomes
            // two points in that order.
            if (string.IsNullOrWhiteSpace(polygon)) return null;
            else
            {
                System.Collections.Generic.List<PostionItem> polygons = new System.Collections.Generic.List<PostionItem>();
                string[] ps = polygon.Split(new char[] { ';' });
                foreach(string p in ps)
                {
                    PostionItem position;
                    position = new PostionItem();
                    string[] strs = p.Split(new char[] { ',' });
                    position.Latitude = Convert.ToDouble(strs[0]);
                    position.Longitude = Convert.ToDouble(strs[1]);
                    polygons.Add(position);
                }
                return polygons.ToArray();
            }
        }
        #endregion

        #region MachineType

        public static MachineTypeItem[] GetMachineTypes()
        {
            System.Collections.Generic.List<MachineTypeItem> machineTypes = new System.Collections.Generic.List<MachineTypeItem>();
            // A null list from the machine service yields an empty array; each type keeps only its
            // ID and Name.
            AssetType[] ats = Machines.MachineManagement.GetMachineTypes();
            if (ats != null)
            {
                foreach (AssetType at in ats)
                {
                    machineTypes.Add(new MachineTypeItem { ID = at.ID, Name = at.Name });
                }
            }
            return machineTypes.ToArray();
        }

        #endregion

        #region JobSitePolygon

        public static Shape.MapPoint[] ImportJobsitePolygon(string filename, byte[] buffer)
        {
            Shape.Shape shape = new Shape.Shape();
            // The parser is chosen by file extension, ignoring case; with any other extension no
            // parser runs.
            if (filename.EndsWith(".shp", StringComparison.OrdinalIgnoreCase))
                Shape.ShapeFileParser.ParseFromShapeFile(buffer, shape);
            else if (filename.EndsWith(".kml", StringComparison.OrdinalIgnoreCase))
                Shape.ShapeFileParser.ParseFromKMLFile(buffer, shape);
            else if (filename.EndsWith(".kmz", StringComparison.OrdinalIgnoreCase))
                Shape.ShapeFileParser.ParseFromKMZFile(buffer, shape);

            // Only the first ring of the first polygon is returned; further polygons and rings are
            // dropped, and a shape with no polygon or ring gives an empty array.
            if (shape.Polygons.Count > 0 && shape.Polygons[0].Rings.Count > 0)
            {
                return shape.Polygons[0].Rings[0].Points.ToArray();
            }
            else return new Shape.MapPoint[0];

        }

        #endregion
    }
}
