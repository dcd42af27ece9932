using FI.FIC.Contracts.DataObjects.BaseObject;

namespace FI.FIC.Models
{
    /// <summary>
    /// FIC packages: the package records (table PackageInfo) kept for exported and imported
    /// packages.
    /// </summary>
    public partial class PackageManager : ManagerBase
    {
        /// <summary>
        /// Records a package of virtual data connections: its PackageInfo row is written (an
        /// earlier row with the same IID is replaced), with the password as the package holds it.
        /// </summary>
        public void SaveExportDCPackageInfo(PackageInfo package)
        {
            using (var tran = BeginFICDbTransaction())
            {
                tran.ExecSQL("delete from PackageInfo where IID={0}", package.IID);
                EntityStore.Insert(tran, "PackageInfo", package,
                    EntityStore.Column("PackageID", package.PackageID),
                    EntityStore.Column("PassWord", package.PassWord),
                    EntityStore.Column("PackageDirection", package.PackageDirection),
                    EntityStore.Column("PackageType", package.PackageType));
                tran.Commit();
            }
        }
    }
}
