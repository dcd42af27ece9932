using Zenlanix.Fleet.Services.Asset;

namespace WeltaVex.Contractor.Machines
{
    /// <summary>
    /// Custom attribute definition together with its value. Value is stored as a string whatever
    /// the DataType is.
    /// </summary>
    public class MachineAttributeClient
    {
        public int ID { get; set; }
        public string DisplayText { get; set; }
        public string Format { get; set; }
        public string Description { get; set; }
        public MachineAttributeDataTypes DataType { get; set; }
        public bool Multiline { get; set; }
        public int Length { get; set; }
        public int Precision { get; set; }

        /// <summary>
        /// this is the user inputted value
        /// </summary>
        public string Value { get; set; }
        public bool Dropdown { get; set; }

        /// <summary>
        /// a list of possible values seperated by "¯"
        /// </summary>
        public string DataSource { get; set; }
    }
}
