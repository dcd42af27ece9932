using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts
{
    /// <summary>
    /// A request sent by a FIC client: who sends it (login, session, language, time offset) and which service method it calls with which parameters.
    /// </summary>
    [Serializable]
    public class FICNetRequestObject
    {
        public string LoginIID { get; set; }
        public string SessionID { get; set; }
        public string LanguageID { get; set; } = "en-us";
        public int UtcOffset { get; set; }
        public int Flag { get; set; }
        public string AppName { get; set; }
        /// <summary>Full name of the service interface called.</summary>
        public string ServiceType { get; set; }
        public string MethodName { get; set; }
        public object[] Parameters { get; set; }
    }
}
