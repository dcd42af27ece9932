using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// An imported print module file (DLL) of the financial reports, with the modules it offers (table PrintModuleInfo).
    /// </summary>
    [Serializable]
    public class PrintModuleInfo
    {
        [FIDatatableColumnMapping("FileName")]
        public string FileName { get; set; }
        [FIDatatableColumnMapping("Extension")]
        public string Extension { get; set; }
        [FIDatatableColumnMapping("Version")]
        public string Version { get; set; }
        [FIDatatableColumnMapping("Description")]
        public string Description { get; set; }
        [FIDatatableColumnMapping("UpdateTime")]
        public DateTime UpdateTime { get; set; }
        [FIDatatableColumnMapping("FileContent")]
        public byte[] FileContent { get; set; }
        public List<PrintModule> Modules { get; set; } = new List<PrintModule>();
    }
}
