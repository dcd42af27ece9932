using FI.FIC.FrsCalculator;
using FI.FRPT;

namespace FI.FIC.ChartCalc.Snapshot
{
    /// <summary>
    /// Sends the general-ledger amounts computed from a snapshot to the financial reports, through
    /// the external application service under the snapshot's own application code, so the rows
    /// are checked and stored as any other external ledger data.
    /// </summary>
    public class SnapshotFRPTService
    {
        /// <summary>
        /// The part after the comma is the application code that the FRS database resolves to the
        /// data source of the rows.
        /// </summary>
        private const string SNAPSHOT_AUTH_CODE = "FIC,FICSnapshot";

        private readonly ExtAppService _Service = new ExtAppService();

        /// <summary>
        /// Result false with an error code when a row is rejected or the store fails.
        /// </summary>
        public ExtAppResult SetGLDataForYear(ExtAppGLDataForYear[] data)
        {
            return _Service.SetGLDataForYear(SNAPSHOT_AUTH_CODE, data);
        }
    }
}
