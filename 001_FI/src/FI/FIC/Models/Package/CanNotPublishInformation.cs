/*
 * Serializable record naming one object that cannot be published: its business object type, its
 * IID and its name, each marked for Newtonsoft.Json serialization.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Newtonsoft.Json;

namespace FI.FIC.Models.Package
{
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
