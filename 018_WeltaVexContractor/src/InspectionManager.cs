/*
 * Fetches an inspection package's raw bytes from the fleet inspection service under the caller's
 * session, and derives a file name from the parsed package.
 */
using Zenlanix.Fleet.Services.Inspection.Package;
using Zenlanix.ServiceModel;


namespace WeltaVex.Contractor
{
    public class InspectionManager
    {
        public static byte[] GetInspectionPackage(string sessionid, string custid, string pkgid,out string name)
        {
            var svc = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Inspection.Package.InspectPackageProvider>();

            svc.SessionID = sessionid;
            var buf = svc._GetPackageContent(custid, pkgid);
            // The buffer is parsed only to read PackageName, and ".ins" is appended; a null buffer
            // returns null with an empty name.
            if (buf != null)
            {
                var p = InspectPackage.FromBuffer(buf);
                name = p.PackageName + ".ins";
                return buf;

            }
            name = "";
            return null;
        }
    }
}
