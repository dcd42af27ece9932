using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Credentials
{
    /// <summary>
    /// An entry of the API dictionary.
    /// </summary>
    public class APIDictionaryItem : FleetDataItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public bool IsEnabled { get; set; }
    }
}
