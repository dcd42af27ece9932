/*
 * A server message passed in batches to callbacks registered through SubscribeMessage; its four
 * values are set only by the constructor.
 */
namespace FI.FIC
{
    public sealed class MessageInformation
    {
        public int ID
        {
            get;
            private set;
        }

        public string Host
        {
            get;
            private set;
        }

        public int Category
        {
            get;
            private set;
        }

        public string Body
        {
            get;
            private set;
        }

        /// <summary>
        /// id and category are both int, so swapped arguments still compile.
        /// </summary>
        public MessageInformation(int id, int category, string host, string body)
        {
            this.ID = id;
            this.Category = category;
            this.Body = body;
            this.Host = host;
        }
    }
}
