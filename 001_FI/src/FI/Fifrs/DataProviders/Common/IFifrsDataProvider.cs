using System.Collections.Generic;
using System.Data;

namespace FI.Fifrs.DataProviders.Common
{
    /// <summary>
    /// A ledger data provider, loaded from an assembly stored in DataProvider_G5 (the first
    /// exported type that implements this interface). It hands the ledger's transactions and
    /// monthly values to FRS.
    /// </summary>
    public interface IFifrsDataProvider
    {
        /// <summary>
        /// Transactions of one account/sub account in one month, limited to the given
        /// departments and locations (an empty list means all).
        /// </summary>
        List<GlTran> GetGLTrans(int year, int month, string account, string subaccount, List<string> departments, List<string> locations);

        /// <summary>
        /// Monthly ledger values of the years fromyear to toyear, in the layout of MonthlyData.
        /// </summary>
        DataTable GetGLValues(int fromyear, int toyear);
    }
}
