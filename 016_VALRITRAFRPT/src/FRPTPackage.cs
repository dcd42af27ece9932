/*
 * Serializable container pairing a list of report entries with package metadata; a newly built
 * package has every field set, including empty non-null lists.
 */
using System;
using System.Collections.Generic;

namespace VALRITRA.FRPT
{
    [Serializable]
    public class FRPTPackage
    {
        public int ProtectedLevel = 0;
        public string Publisher = "VALRITRA";
        /// <summary>
        /// Captured in UTC once, when the object is constructed.
        /// </summary>
        public DateTime CreateDate = DateTime.Now.ToUniversalTime();
        public string Version = "";
        public string Password = "";
        public List<string> Reserved { get; private set; }
        public List<FRPTReportPackageValue> Reports = new List<FRPTReportPackageValue>();

        public FRPTPackage()
        {
            Reserved = new List<string>();
        }
    }
}
