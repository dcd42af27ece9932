using Zenlanix.Data;
using Zenlanix.Security;
using System.Data.Common;
using System.Net.Mail;
using Zenlanix.Fleet.Services.WorkOrderModel;
using Zenlanix.Fleet.Services.OrganTree;
using FI.FisClientBLBase;
using FS = Zenlanix.Fleet.Services;
using Foresight.Fis.Spatial;
using Zenlanix.Standard.Drawing;
using Zenlanix.Standard;
using System.Net.Mime;
using Zenlanix.Fleet.Services.Device;
using Zenlanix.Fleet.Services.MaintenanceManagement;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.Part;
using Zenlanix;
using Zenlanix.Data.UI;
using FI.FleetLogin.Common;
using FE = Zenlanix.Fleet.Services.WorkOrderModel.Entity;

namespace WeltaVex.Contractor
{
    public partial class SystemParams: FI.FisClientBLBase.FleetSystemParams
    {
        
    }
    
}
