/*
 * Holds licence terms: start and expiry dates, a grace period in days, a maximum user number and a
 * list of named items. LicenseData computes expiry by comparing calendar dates with today and
 * looks up items by key. It handles only the XML hooks of DataTransferObject2, and each
 * LicenseItem writes and reads its own child elements beneath an Item element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Zenlanix.ServiceModel
{
    /// <summary>
    /// Plain licence entry that converts itself to and from child elements of a node supplied by
    /// LicenseData.
    /// </summary>
    public sealed class LicenseItem
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Appends Key, Value, Description and Name elements in that order; a null property is
        /// written as an empty string, so after a round trip null comes back as "".
        /// </summary>
        public void ToXml(XElement node)
        {
            XElement keyNode = new XElement("Key");
            keyNode.Value = Key == null ? string.Empty : Key;
            node.Add(keyNode);

            XElement valueNode = new XElement("Value");
            valueNode.Value = Value == null ? string.Empty : Value;
            node.Add(valueNode);

            XElement descNode = new XElement("Description");
            descNode.Value = Description == null ? string.Empty : Description;
            node.Add(descNode);

            XElement nameNode = new XElement("Name");
            nameNode.Value = Name == null ? string.Empty : Name;
            node.Add(nameNode);
        }

        /// <summary>
        /// Matches element names case-insensitively, so "KEY" and "key" both set Key; the order of
        /// elements does not matter and unknown names are ignored.
        /// </summary>
        public void FromXml(XElement node)
        {
            foreach (XElement e in node.Elements())
            {
                string name = e.Name.ToString();

                if (string.Compare(name, "Key", StringComparison.OrdinalIgnoreCase) == 0)
                    Key = e.Value;
                else if (string.Compare(name, "Value", StringComparison.OrdinalIgnoreCase) == 0)
                    Value = e.Value;
                else if (string.Compare(name, "Description", StringComparison.OrdinalIgnoreCase) == 0)
                    Description = e.Value;
                else if (string.Compare(name, "Name", StringComparison.OrdinalIgnoreCase) == 0)
                    Name = e.Value;
            }
        }        
    }

    /// <summary>
    /// Licence terms with expiry checks; the fields default to today's date for both dates and 5
    /// for the grace period and the maximum user number.
    /// </summary>
    public sealed class LicenseData : DataTransferObject2
    {
        #region Fields...
        public System.DateTime StartDate = DateTime.Today;
        public System.DateTime ExpireDate = DateTime.Today;
        public int GracePeriod = 5;
        public int MaxUserNumber = 5;
        private List<LicenseItem> _Items = new List<LicenseItem>();
        #endregion

        #region Properties...
        public bool Expired            
        {
            get {
                // Only the date parts are compared, so the licence counts as expired from the day
                // after ExpireDate, not during ExpireDate itself.
                return ExpireDate.Date < DateTime.Today.Date;
            }
        }     
   
        public bool ExpiredWithGracePeriod
        {
            get {
                // A grace period of zero or less falls back to plain expiry; otherwise, with
                // ExpireDate on day 10 and GracePeriod 5, the result is false through day 15 and
                // true from day 16.
                if (GracePeriod <= 0) return Expired;
                DateTime dt = ExpireDate.AddDays((double)GracePeriod);
                return dt.Date < DateTime.Today.Date;
            }
        }     

        public DateTime ExpireDateWithGracePeriod
        {
            get {
                // For non-positive grace periods the extended date is ExpireDate itself, which
                // matches the fallback in ExpiredWithGracePeriod.
                if (GracePeriod <= 0) return ExpireDate;
                return ExpireDate.AddDays((double)GracePeriod);
            }
        }

        public List<LicenseItem> Items
        {
            get {
                return _Items;
            }
        }

        /// <summary>
        /// Linear, case-insensitive search that returns the first item whose Key matches and null
        /// when none does.
        /// </summary>
        public LicenseItem this[string key]
        {
            get {
                foreach (LicenseItem item in _Items) {
                    if (string.Compare(item.Key, key, StringComparison.OrdinalIgnoreCase) == 0)
                        return item;
                }
                return null;
            }
        }
        #endregion

        #region Methods...
        /// <summary>
        /// Each child of the Items element becomes a LicenseItem whatever its element name, and it
        /// is appended to the existing list, which is not cleared first.
        /// </summary>
        protected override void OnXmlDeserialize(XElement node)
        {
            base.OnXmlDeserialize(node);

            foreach (XElement e in node.Elements())
            {
                string name = e.Name.ToString();

                if (IsEqual(name, "StartDate")) StartDate = ReadDateTime(e);
                else if (IsEqual(name, "ExpireDate")) ExpireDate = ReadDateTime(e);
                else if (IsEqual(name, "GracePeriod")) GracePeriod = ReadInt32(e);
                else if (IsEqual(name, "MaxUserNumber")) MaxUserNumber = ReadInt32(e);
                else if (IsEqual(name, "Items"))
                {
                    foreach (XElement e1 in e.Elements())
                    {
                        LicenseItem item = new LicenseItem();
                        item.FromXml(e1);                        
                        _Items.Add(item);
                    }
                }
            }
        }
        protected override void OnXmlSerialize(XElement node)
        {
            base.OnXmlSerialize(node);
            
            WriteDateTime(node, "StartDate", StartDate);
            WriteDateTime(node, "ExpireDate", ExpireDate);
            WriteInteger(node, "GracePeriod", GracePeriod);
            WriteInteger(node, "MaxUserNumber", MaxUserNumber);

            // Wraps every entry in its own Item element under a single Items container, which is
            // the shape OnXmlDeserialize reads back.
            XElement itemsNode = new XElement("Items");
            node.Add(itemsNode);

            foreach (LicenseItem item in _Items)
            {
                XElement itemNode = new XElement("Item");
                itemsNode.Add(itemNode);
                item.ToXml(itemNode);
            }
        }
        #endregion
    }
}
