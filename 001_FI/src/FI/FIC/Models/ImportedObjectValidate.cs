using System;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Models
{
    /// <summary>
    /// Checks on objects that came into FIC with a package.
    /// </summary>
    public static class ImportedObjectValidate
    {
        /// <summary>
        /// An object listed in a package (PackageList) may be used only while that package is
        /// still installed (its PackageInfo row exists); otherwise an FIException is thrown.
        /// Objects that came with no package pass.
        /// </summary>
        public static void DOValidate(string objectIID, BusinessObjectType objectType)
        {
            var db = ManagerBase.FICDbAccess;
            int listed = Convert.ToInt32(db.GetRC1BySQL("select count(1) from PackageList where ObjectIID={0} and ObjectType={1}", objectIID, (int)objectType));
            if (listed == 0)
            {
                return;
            }
            int installed = Convert.ToInt32(db.GetRC1BySQL("select count(1) from PackageInfo where PackageID in (select PackageIID from PackageList where ObjectIID={0} and ObjectType={1})", objectIID, (int)objectType));
            if (installed == 0)
            {
                throw new Zenlanix.FIException(0u, "The object belongs to a package that is no longer installed.", null);
            }
        }
    }
}
