using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// An object of a right-click menu, with what decides its rights.
    /// </summary>
    [Serializable]
    public class MenuData
    {
        public string IID { get; set; }
        public int Level { get; set; }
        public string Creater { get; set; }
        public int SecretType { get; set; }
        public string ChartClassIID { get; set; }
    }
}
