/*
 * A curfew as an Id and Title, exchanged through ICurfewClient calls.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    public class CurfewInfo : FleetDataItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }
}
