/*
 * The two states an invoice's Status field can take.
 */
namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    public enum WorkOrderInvoiceStatus
    {
        Paid,
        Credit
    }
}
