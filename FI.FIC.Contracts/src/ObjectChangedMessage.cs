using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts
{
    /// <summary>
    /// A change notification of a FIC object (catalog, kind of change, key), passed between servers through the msg table as text.
    /// </summary>
    [Serializable]
    public class ObjectChangedMessage
    {
        public EMObjectChangedCatalog ObjectCatalog { get; set; }
        public EMObjectChangedType ObjectType { get; set; }
        public string ObjectKey { get; set; }
        /// <summary>Identifies the client that caused the change, so it can skip its own messages.</summary>
        public string ClientIdentity { get; set; }
        /// <summary>Version number of the message (the id of its row), ascending.</summary>
        public long AutoIncrease { get; set; }

        private const char Separator = '|';

        /// <summary>
        /// Text form of the message as stored in the msg table: catalog|type|client|key (catalog and type as numbers).
        /// The key comes last, so it may itself contain the separator. AutoIncrease is not part of it (it is the row id).
        /// </summary>
        public override string ToString()
        {
        return string.Concat(((int)ObjectCatalog).ToString(), Separator, ((int)ObjectType).ToString(), Separator,
        (ClientIdentity ?? string.Empty).Replace(Separator, ' '), Separator, ObjectKey ?? string.Empty);
        }

        /// <summary>
        /// Reads a message from the text ToString gives. Throws FormatException when the text has fewer than four parts
        /// or the catalog or type is no number.
        /// </summary>
        public static ObjectChangedMessage Parse(string text)
        {
        if (text == null)
        throw new ArgumentNullException("text");
        string[] parts = text.Split(new char[] { Separator }, 4);
        if (parts.Length < 4)
        throw new FormatException("Not an object changed message: " + text);
        return new ObjectChangedMessage
        {
        ObjectCatalog = (EMObjectChangedCatalog)int.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture),
        ObjectType = (EMObjectChangedType)int.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture),
        ClientIdentity = parts[2],
        ObjectKey = parts[3],
        };
        }
    }
}
