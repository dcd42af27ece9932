namespace WeltaVex.Contractor.Site
{
    /// <summary>
    /// One value that a page writes as a JSON object ({"Value": ...}) instead of a bare string.
    /// </summary>
    public class ValueObject<T>
    {
        public ValueObject(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
