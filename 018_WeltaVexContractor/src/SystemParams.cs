using Zenlanix.Data;
using Zenlanix.Security;
using System.Data.Common;
using System.Net.Mail;
using FS = Zenlanix.Fleet.Services;
using Zenlanix.Standard;
using System.Net.Mime;
using Zenlanix.Fleet.Services.Device;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix;

namespace WeltaVex.Contractor
{
    public static partial class SystemParams
    {
        
    }
    
}
