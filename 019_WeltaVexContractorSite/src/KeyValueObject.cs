namespace WeltaVex.Contractor.Site
{
    /// <summary>
    /// A key and its value that a page writes as a JSON object ({"Key": ..., "Value": ...}),
    /// e.g. a machine type's id and name.
    /// </summary>
    public class KeyValueObject<TKey, TValue>
    {
        public KeyValueObject(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }
}
