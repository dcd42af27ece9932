using FI.ZALVITRA.Contracts.DataObjects.BaseObject;
using FI.ZALVITRA.Contracts.DataObjects.Enumeration;
using FI.ZALVITRA.Contracts.DBA;
using Newtonsoft.Json;

namespace FI.ZALVITRA.Models.Package
{
    /// <summary>
    /// Lists an object that cannot be published, with its type, IID and name, for JSON transfer.
    /// </summary>
    [System.Serializable]
    public class CanNotPublishInformation
    {
        [JsonProperty]
        public BusinessObjectType ObjectType { get; set; }

        [JsonProperty]
        public string IID { get; set; }

        [JsonProperty]
        public string ObjectName { get; set; }
    }
}
