/*
 * Describes one dependency of a plugin by its type, name and description, all of them plain
 * strings.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class PluginDependency : FICDataTransferObject
    {
        public string DependType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
