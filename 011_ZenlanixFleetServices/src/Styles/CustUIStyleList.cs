using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zenlanix.Fleet.Services.Styles
{
    /// <summary>
    /// The UI styles of a company; it enumerates its Items. JsonObject keeps it an object on the
    /// wire (with its Items) rather than a bare array.
    /// </summary>
    [JsonObject]
    public class CustUIStyleList : FleetDataItem, IEnumerable<CustUIStyle>
    {
        public List<CustUIStyle> Items { get; set; } = new List<CustUIStyle>();

        public IEnumerator<CustUIStyle> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
