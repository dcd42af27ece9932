/*
 * Plain data holders for a data source: its identity, key and value captions, and an array of
 * items where each item can carry its own nested SubData array, forming a tree.
 */
namespace FI.FIC
{
    public class DataSourceObject
    {
        public string IID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// true for flat,false for relative
        /// </summary>
        public bool IsFlat { get; set; }
        public DataSourceData[] Data { get; set; }
        public string KeyCaption { get; set; }
        public string ValueCaption { get; set; }
    }

    public class DataSourceData
    {
        public string ID { get; set; }
        public object Value { get; set; }
        public string PID { get; set; }
        public string Description { get; set; }
        public DataSourceData[] SubData { get; set; }
    }
}
