/*
 * Builds the link that opens the machine detail workspace and reads its settings from one system
 * parameter. GetConfig parses that parameter, a string of key=value pairs joined by '&', into a
 * MachineDetailWorkspaceConfig. GenerateMachineDetailWSPURL turns the configured pivot IIDs into a
 * JSON list filled with the machine ID and VIN, URL-encodes it, and formats it into the page path.
 * SetConfig writes the same key=value format back.
 */
using Zenlanix;
using Zenlanix.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;

namespace WeltaVex.Contractor
{
    public class MachineDetailWorkspace
    {
        private const string MachineDetailWSP = "MachineDetailWSP";
        /// <summary>
        /// {0} is the workspace IID and {1} is the URL-encoded pivot JSON.
        /// </summary>
        private const string Path = "fic/FIC.aspx?IID={0}&wspivots={1}";

        /// <summary>
        /// 获取设备详情界面配置的URL路径
        /// </summary>
        /// <param name="machineid"></param>
        /// <param name="vin"></param>
        /// <param name="openMode"></param>
        /// <returns></returns>
        public static string GenerateMachineDetailWSPURL(string machineid, string vin, out int openMode)
        {
            var wsp = GetConfig();
            openMode = wsp.OpenMode;
            var pivots = new List<WorkspacePivotItem>();
            // A pivot is added only when its IID is configured. If only the machine ID pivot is
            // set and machineid is "123", the list serializes to one item whose vals is ["123"].
            if (!string.IsNullOrEmpty(wsp.MachineIDPivotIID))
            {
                var midItem = new WorkspacePivotItem();
                midItem.iid = wsp.MachineIDPivotIID;
                midItem.vals = new string[] { machineid };
                pivots.Add(midItem);
            }

            if (!string.IsNullOrEmpty(wsp.VINPivotIID))
            {
                var v = new WorkspacePivotItem();
                v.iid = wsp.VINPivotIID;
                v.vals = new string[] { vin };
                pivots.Add(v);
            }

            var wspPivots = JsonConvert.SerializeObject(pivots);
            // URL-encoding keeps the JSON's quotes, brackets and braces intact inside the query
            // string.
            wspPivots = HttpUtility.UrlEncode(wspPivots);
            return string.Format(Path, wsp.WorkspaceIID, wspPivots);
        }

        public static MachineDetailWorkspaceConfig GetConfig()
        {
            var wsp = new MachineDetailWorkspaceConfig();
            var config = SystemParams.GetStringParam(MachineDetailWSP);
            if (!string.IsNullOrEmpty(config))
            {
                // Keys are matched case-insensitively and unknown keys are skipped. An entry that
                // does not split into exactly two parts on '=' is ignored. For example,
                // "wspid=W1&openmode=2" yields WorkspaceIID "W1" and OpenMode 2.
                var entries = config.Split('&');
                foreach (var e in entries)
                {
                    var kv = e.Split('=');
                    if (kv.Length == 2)
                    {
                        if (string.Equals("wspid", kv[0], StringComparison.OrdinalIgnoreCase)) wsp.WorkspaceIID = kv[1];
                        else if (string.Equals("midpivotid", kv[0], StringComparison.OrdinalIgnoreCase)) wsp.MachineIDPivotIID = kv[1];
                        else if (string.Equals("vinpivotid", kv[0], StringComparison.OrdinalIgnoreCase)) wsp.VINPivotIID = kv[1];
                        else if (string.Equals("openmode", kv[0], StringComparison.OrdinalIgnoreCase))
                        {
                            int mode = 0;
                            // OpenMode stays 0 unless the value parses as an integer.
                            if (int.TryParse(kv[1], out mode)) wsp.OpenMode = mode;
                        }
                    }
                }
            }
            
            
            return wsp;
        }

        private static void SetConfig(MachineDetailWorkspaceConfig config)
        {
            // The stored OpenMode replaces the one passed in, so saving through here never changes
            // OpenMode.
            config.OpenMode = GetConfig().OpenMode;//临时处理，为了兼容新加入的OpenMode
            // Writes the keys GetConfig reads, in the same key=value form.
            string value = string.Format("wspid={0}&midpivotid={1}&vinpivotid={2}&openmode={3}", 
                config.WorkspaceIID, config.MachineIDPivotIID, config.VINPivotIID, config.OpenMode);
            SystemParams.SetStringParam(MachineDetailWSP, value);
        }
    }

    public class MachineDetailWorkspaceConfig
    {
        public string WorkspaceIID { get; set; }
        public int OpenMode { get; set; }
        public string MachineIDPivotIID { get; set; }
        public string VINPivotIID { get; set; }
    }

    public class WorkspacePivotItem
    {
        public string iid { get; set; }
        public string[] vals { get; set; }
    }

    /// <summary>
    /// A wrapper to System.Drawing.Color
    /// </summary>
    public class IIColor
    {
        public byte Alpha { get; set; }
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
    }
}
