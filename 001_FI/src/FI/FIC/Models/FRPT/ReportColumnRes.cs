/*
 * Holds one language's texts for a report column: LGID names the language, and each instance
 * carries Title, Title1, Title2, Title3 and a Description.
 */
using System;

namespace FI.FIC.Models.FRPT
{
    [Serializable]
    public  class ReportColumnRes
    {
        public string LGID
        {
            get;
            set;
        }
        public string Title
        {
            get;
            set;
        }
        public string Title1
        {
            get;
            set;
        }
        public string Title2
        {
            get;
            set;
        }
        public string Title3
        {
            get;
            set;
        }
        public string Description
        {
            get;
            set;
        }
        
    }
}
