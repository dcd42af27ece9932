namespace FI.FIC
{
    /// <summary>
    /// 定义日期的显示格式的定义
    /// </summary>
    internal static class FormatDate
    {
        /// <summary>
        /// Format Appreance -> 6/27
        /// </summary>
        public const string Md = "{0:M/d}";

        /// <summary>
        /// Format Appreance -> 6/27/00
        /// </summary>
        public const string Mdyy = "{0:M/d/yy}";

        /// <summary>
        /// Format Appreance -> 6/27/2000
        /// </summary>
        public const string Mdyyyy = "{0:M/d/yyyy}";

        /// <summary>
        /// Format Appreance -> 06/27/00
        /// </summary>
        public const string MMddyy = "{0:MM/dd/yy}";

        /// <summary>
        /// Format Appreance -> 06/27/2000
        /// </summary>
        public const string MMddyyyy = "{0:MM/dd/yyyy}";

        /// <summary>
        /// Format Appreance -> Jun 27,2000
        /// </summary>
        public const string MMMdyyyy = "{0:MMM d,yyyy}";

        /// <summary>
        /// Format Appreance -> 27-Jun
        /// </summary>
        public const string ddMMM = "{0:dd-MMM}";

        /// <summary>
        /// Format Appreance -> 27-Jun-00
        /// </summary>
        public const string ddMMMyy = "{0:dd-MMM-yy}";

        /// <summary>
        /// Format Appreance -> 27-Jun-2000
        /// </summary>
        public const string ddMMMyyyy = "{0:dd-MMM-yyyy}";

        /// <summary>
        /// Format Appreance -> Jun-00
        /// </summary>
        public const string MMMyy = "{0:MMM-yy}";

        /// <summary>
        /// Format Appreance -> June-00
        /// </summary>
        public const string MMMMyy = "{0:MMMM-yy}";

        /// <summary>
        /// Format Appreance -> Jun-2000
        /// </summary>
        public const string MMMyyyy = "{0:MMM-yyyy}";

        /// <summary>
        /// Format Appreance -> June 27, 2000
        /// </summary>
        public const string MMMMddyyyy = "{0:MMMM dd, yyyy}";

        /// <summary>
        /// Format Appreance -> Tue,Jun 27,2000
        /// </summary>
        public const string dddMMMdyyyy = "{0:ddd,MMM d,yyyy}";

        /// <summary>
        /// Format Appreance -> 15:45
        /// </summary>
        public const string Hm = "{0:H:m}";

        /// <summary>
        /// Format Appreance -> 15:45
        /// </summary>
        public const string HHmm = "{0:HH:mm}";

        /// <summary>
        /// Format Appreance -> 15:45:20
        /// </summary>
        public const string HHmmss = "{0:HH:mm:ss}";

        /// <summary>
        /// Format Appreance -> 03:45 PM
        /// </summary>
        public const string hhmmtt = "{0:hh:mm tt}";

        /// <summary>
        /// Format Appreance -> 03:45:20 PM
        /// </summary>
        public const string hhmmsstt = "{0:hh:mm:ss tt}";

        /// <summary>
        /// Format Appreance -> 45:20.00
        /// </summary>
        public const string mmssff = "{0:mm:ss.ff}";

        /// <summary>
        /// Format Appreance -> 06/27/00 03:45 PM
        /// </summary>
        public const string MMddyyhhmmtt = "{0:MM/dd/yy hh:mm tt}";

        /// <summary>
        /// Format Appreance -> 06/27/2000 03:45 PM
        /// </summary>
        public const string MMddyyyyhhmmtt = "{0:MM/dd/yyyy hh:mm tt}";

        /// <summary>
        /// Format Appreance -> 06/27/00 15:45
        /// </summary>
        public const string MMddyyHHmm = "{0:MM/dd/yy HH:mm}";

        /// <summary>
        /// Format Appreance -> 06/27/2000 15:45
        /// </summary>
        public const string MMddyyyyHHmm = "{0:MM/dd/yyyy HH:mm}";

        /// <summary>
        /// Format Appreance -> Tue,June 27,2000
        /// </summary>
        public const string dddMMMMddyyyy = "{0:ddd,MMMM dd,yyyy}";

        /// <summary>
        /// Format Appreance -> Tuesday,June 27,2000
        /// </summary>
        public const string ddddMMMMddyyyy = "{0:dddd,MMMM dd,yyyy}";

        /// <summary>
        /// Format Appreance -> Tuesday,June 27,2000 15:45
        /// </summary>
        public const string ddddMMMMddyyyyHHmm = "{0:dddd,MMMM dd,yyyy HH:mm}";

        /// <summary>
        /// Format Appreance -> Tuesday,June 27,2000 15:45:30
        /// </summary>
        public const string ddddMMMMddyyyyHHmmss = "{0:dddd,MMMM dd,yyyy HH:mm:ss}";

        /// <summary>
        /// Format Appreance -> 6/27/2000 15:45
        /// </summary>
        public const string MdyyyyHHmm = "{0:M/d/yyyy HH:mm}";

        /// <summary>
        /// Format Appreance -> 06/27/2000 15:45:30
        /// </summary>
        public const string MMddyyyyHHmmss = "{0:MM/dd/yyyy HH:mm:ss}";
    }
}
