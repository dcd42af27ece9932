/*
 * Wraps a text message participator history record, set once in the constructor, and derives
 * display strings from it: the update time in a fixed month/day/year 12-hour format and a
 * formatted customer number.
 */
using WeltaVex.Contractor;
using Newtonsoft.Json;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;

namespace WeltaVex.Contractor.Site.Maintenance
{
    class TextMessageParticipatorHistoryClient
    {
        public TextMessageParticipatorHistory History { get; }
        /// <summary>
        /// When History is null, ?. yields null and ?? turns it into an empty string, so this
        /// property never returns null.
        /// </summary>
        public string UpdatedOnStr => History?.UpdatedOn.ToString("M/d/yyyy h:mm tt") ?? string.Empty;
        public string CustomerNumberFormatted => Zenlanix.Standard.PhoneNumber.FormatPhoneNumber(History?.CustomerNumber);

        public TextMessageParticipatorHistoryClient(TextMessageParticipatorHistory history)
        {
            History = history;
        }
    }
}
