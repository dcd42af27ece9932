using System;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// One account range of a report row, column or cell: from account/sub account to account/sub
    /// account. From and To are written like the ledger's FullAccount, the account followed by the
    /// sub account in five digits ("4000" and "12" give "400000012"); a side with no account is "".
    /// </summary>
    [Serializable]
    public class AccountFilter
    {
        private string _FromAccount = "";
        private string _FromSubAccount = "";
        private string _ToAccount = "";
        private string _ToSubAccount = "";

        public string FromAccount
        {
            get { return _FromAccount; }
            set { _FromAccount = (value ?? "").Trim(); }
        }

        public string FromSubAccount
        {
            get { return _FromSubAccount; }
            set { _FromSubAccount = (value ?? "").Trim(); }
        }

        public string ToAccount
        {
            get { return _ToAccount; }
            set { _ToAccount = (value ?? "").Trim(); }
        }

        public string ToSubAccount
        {
            get { return _ToSubAccount; }
            set { _ToSubAccount = (value ?? "").Trim(); }
        }

        /// <summary>
        /// Lower bound; with no sub account the range starts at sub account 00000.
        /// </summary>
        public string From
        {
            get { return JoinAccount(_FromAccount, _FromSubAccount, "00000"); }
        }

        /// <summary>
        /// Upper bound; with no sub account the range runs to sub account 99999.
        /// </summary>
        public string To
        {
            get { return JoinAccount(_ToAccount, _ToSubAccount, "99999"); }
        }

        /// <summary>
        /// A filter with neither bound restricts nothing.
        /// </summary>
        public bool IsEmpty
        {
            get { return From == "" && To == ""; }
        }

        private static string JoinAccount(string account, string subaccount, string nosubaccount)
        {
            if (account == "")
                return "";
            if (subaccount == "")
                return account + nosubaccount;
            return account + subaccount.PadLeft(5, '0');
        }

        /// <summary>
        /// An account part may be empty; otherwise it holds no quote and no separator, since it is
        /// compared as text in SQL conditions.
        /// </summary>
        public static bool IsValidAccount(string account)
        {
            if (account == null)
                return false;
            return account.IndexOfAny(new char[] { '\'', ';', '"' }) < 0;
        }

        public override bool Equals(object obj)
        {
            AccountFilter af = obj as AccountFilter;
            if (af == null)
                return false;
            return string.Equals(From, af.From, StringComparison.OrdinalIgnoreCase)
                && string.Equals(To, af.To, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (From.ToUpperInvariant() + "~" + To.ToUpperInvariant()).GetHashCode();
        }
    }
}
