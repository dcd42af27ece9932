/*
 * Summarizes a chart for the mobile client, sent by name in the same way as BoardInfo.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Mobile
{
    /// <summary>
    /// Brief information of a chart for the mobile client.
    /// </summary>
    [Serializable]
    public class ChartInfo : FICDataTransferObject
    {
        public string IID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ChartType { get; set; }
        public string Level { get; set; }
        /// <summary>
        /// The privacy flag is named IsPrivate here but IsPersonal in BoardInfo, so code handling
        /// both must use each name.
        /// </summary>
        public bool IsPrivate { get; set; }
        public string Creater { get; set; }
        public string CreateTime { get; set; }
    }
}
