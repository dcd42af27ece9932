/*
 * Holds a workspace's string id, name and description as FICObjectProvider.GetWorkSpaces returns
 * them.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.FIC
{
    /// <summary>
    /// An FIC workspace (dashboard).
    /// </summary>
    public class FICWorkspaceInfo : FleetDataItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
