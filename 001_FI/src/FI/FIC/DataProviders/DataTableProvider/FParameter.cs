/*
 * Describes one query parameter: its identifiers, name, declared database type, current value and
 * default value. Assigning Value also sets ValueSetted, so code can tell a value that was given,
 * even null, from one never touched. ToString joins every field into one string with no separators
 * between them. DataValidate checks whether the current value's text parses as the declared
 * DBDataType.
 */
using System;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Linq;
using System.Text;

namespace FI.FIC.DataProviders.DataTableProvider
{
    public class FParameter
    {
        public Guid ID { get; set; }
        public Guid ParentDTIID { get; set; }
        public Guid ParentIID { get; set; }

        public string Name { get; set; }
        public DBDataType DataType { get; set; }
        public Guid ParamRelation { get; set; }

        /// <summary>
        /// Public field that becomes true on any assignment through Value, including null. Nothing
        /// here sets it back to false.
        /// </summary>
        public bool ValueSetted = false;
        object _Value;
        public object Value
        {
            get { return _Value; }
            set { _Value = value; ValueSetted = true; }
        }

        public object DefaultValue { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Only ID is upper-cased; the other Guids keep the default lower-case hex form.
            sb.Append(ID.ToString().ToUpper());
            sb.Append(ParentDTIID.ToString());
            sb.Append(ParentIID.ToString());
            sb.Append(ParamRelation.ToString());
            // Throws NullReferenceException when Name is null.
            sb.Append(Name.ToString());
            // Appends the enum's numeric value, not its name.
            sb.Append((int)DataType);
            sb.Append(Value == null ? "NULL" : Value.ToString());
            sb.Append(ValueSetted.ToString());
            sb.Append(DefaultValue == null ? "NULL" : DefaultValue.ToString());
            return sb.ToString();
        }

        public bool DataValidate
        {
            get
            {
                bool ret = false;
                // A null value always counts as valid, whatever the declared type.
                if (Value != null)
                {
                    switch (DataType)
                    {
                        case DBDataType.Bit:
                            // bool.TryParse accepts only "True"/"False" in any case, so a value of
                            // 1 or "1" fails.
                            bool b; ret = bool.TryParse(this.Value.ToString(), out b);
                            break;
                        case DBDataType.DateTime:
                            DateTime dt; ret = DateTime.TryParse(this.Value.ToString(), out dt);
                            break;
                        case DBDataType.Numeric:
                            // Numeric is checked as float with the current culture, so "12.5"
                            // passes and "abc" fails.
                            float f; ret = float.TryParse(this.Value.ToString(), out f);
                            break;
                        case DBDataType.UniqueIdentifier:
                            Guid g; ret = Guid.TryParse(this.Value.ToString(), out g);
                            break;
                        case DBDataType.Int:
                            // For example, "12.0" fails for Int even though it is a whole number.
                            int i; ret = int.TryParse(this.Value.ToString(), out i);
                            break;
                        case DBDataType.NVarchar:
                            // Any text is accepted, so no parse is tried.
                            ret = true;
                            break;
                    }
                }
                else ret = true;

                // A DataType with no case here leaves ret false.
                return ret;
            }
        }

    }
}
