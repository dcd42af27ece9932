/*
 * Holds string tokens, each starting with "@", that stand for special filter values such as no
 * restriction, null, or a date relative to the current period, together with bracketed English
 * captions for showing some of them. Nothing in the code links a token to its caption. The pairing
 * rests only on a shared name stem, as with Null and Null_CAPTION.
 */
namespace FI.FIC.Models
{
    public static class PivotDefaultValue
    {
        /// <summary>
        /// 不限, 用于筛选条件 
        /// </summary>
        public const string All = "@all";
        public const string ALL_CAPTION = "( All )";

        /// <summary>
        /// 用于显示标题行
        /// </summary>
        public const string Blank_CAPTION = "( Blank )";

        public const string Null = "@null";
        public const string Null_CAPTION = "( Null )";

        /// <summary>
        ///  用于筛选日期值，当前期间的第一个值
        /// </summary>
        public const string First = "@first";
        public const string First_CAPTION = "( First )";


        /// <summary>
        /// 用于筛选日期值，当前期间的最后一个值
        /// </summary>
        public const string Last = "@last";
        public const string Last_CAPTION = "( Last )";



        /// <summary>
        /// 当月
        /// </summary>
        public const string CM = "@cm";
        public const string CM_CAPTION = "( Current Month )";

        /// <summary>
        /// 当年
        /// </summary>
        public const string CY = "@cy";
        public const string CY_CAPTION = "( Current Year )";

        /// <summary>
        ///  当日
        /// </summary>
        public const string CD = "@cd";

        /// <summary>
        /// 当季度
        /// </summary>
        public const string CQ = "@cq";

        /// <summary>
        /// 当期间
        /// </summary>
        public const string CP = "@cp";

        /// <summary>
        /// 当日
        /// </summary>
        public const string Today = "@today";
        /// <summary>
        /// MonthStart, the two User tokens, CFY and CFP have no caption constant, and Today_CAPTION
        /// pairs with Today only by name.
        /// </summary>
        public const string MonthStart = "@monthstart";

        public const string UserToday = "@usertoday";
        public const string UserMonthStart = "@usermonthstart";
        public const string Today_CAPTION = "( Today )";

        public const string CFY = "@cfy";
        public const string CFP = "@cfp";

    }
}
