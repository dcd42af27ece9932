/*
 * Summarizes one token as a single line of eight fields joined by a separator character, without
 * any token string. JDAPIProvider.GetTokenItems returns arrays of it.
 */
using System;
using System.Text;

using Zenlanix.Standard;

namespace Zenlanix.Service.Credential.JDAPI
{
    public class AuthTokenItem : TextableDTO
    {
        /// <summary>
        /// These API type values are passed to GetTokenItems and CreateAuthUrl by the JDAPIProvider
        /// helpers.
        /// </summary>
        public const string APITYPE_MYJDAPI = "MYJDAPI";
        public const string APITYPE_JDLINK = "JDLINK";
        public const string APITYPE_PUBSUB = "PUBSUB";
        public const string APITYPE_WARRANTY = "WARRANTY";

        /// <summary>
        /// A field value that contains this character splits into extra parts and shifts every
        /// later field on load.
        /// </summary>
        private const char SPLITCHAR = 'ª';

        public string TokenId { get; set; }
        public string CustomerId { get; set; }
        public string AccountName { get; set; }
        public string AppName { get; set; }
        public string ClientId { get; set; }
        public string ApiType { get; set; }
        public string AppStatus { get; set; }
        public DateTime RequestTimeUtc { get; set; }

        public override void LoadText(string txt)
        {
            // The text needs at least eight parts, or indexing throws IndexOutOfRangeException. A
            // time part for which ParseDateTime returns null makes .Value throw.
            string[] parts = txt.Split(SPLITCHAR);
            TokenId = parts[0];
            CustomerId = parts[1];
            AppName = parts[2];
            AccountName = parts[3];
            ClientId = parts[4];
            ApiType = parts[5];
            AppStatus = parts[6];
            RequestTimeUtc = ParseDateTime(parts[7]).Value;
        }

        /// <summary>
        /// In both methods, CustomerId comes before AppName and AppName before AccountName, which
        /// differs from the property order; the two methods must change together.
        /// </summary>
        public override void ToString(StringBuilder sb)
        {
            sb.Append(TokenId); sb.Append(SPLITCHAR);
            sb.Append(CustomerId); sb.Append(SPLITCHAR);
            sb.Append(AppName); sb.Append(SPLITCHAR);
            sb.Append(AccountName); sb.Append(SPLITCHAR);
            sb.Append(ClientId); sb.Append(SPLITCHAR);
            sb.Append(ApiType); sb.Append(SPLITCHAR);
            sb.Append(AppStatus); sb.Append(SPLITCHAR);
            Append(sb, RequestTimeUtc);
        }
    }
}
