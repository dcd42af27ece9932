/*
 * Groups an array of Question items under an Id and a Name for the global section calls.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    public class Section : FleetDataItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Question[] Questions { get; set; }
    }
}
