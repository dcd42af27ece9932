using System.ServiceModel;

namespace FI.FIC.DataProviders.DataTableProvider.DataService
{
    /// <summary>
    /// The FIC data service (a separate WCF service, at FICParams.FICDataServiceAddress) that
    /// copies the rows of a data table into a table of the destination database
    /// (FICParams.FICDataServiceDestDbString), so SQL data tables can be read from the copy.
    /// </summary>
    [ServiceContract(Name = "IFICDataService")]
    public interface IFICDataService
    {
        /// <summary>Refreshes the copy of the data table of the company (now when forceRefresh) and names its table.</summary>
        [OperationContract]
        FICDataServiceResult RefreshDataTable(string companyID, string dataTableIID, bool forceRefresh);
    }
}
