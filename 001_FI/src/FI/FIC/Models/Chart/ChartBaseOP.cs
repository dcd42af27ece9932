/*
 * Base class for chart operation objects that save and restore a chart's extra settings as
 * name/value rows in the ChartPropertyValue table. A ChartItem property takes part only when it
 * carries exactly one ChartPropertyAttribute, found by reflection. Each such property maps to one
 * row keyed by ChartIID and PropertyName, and its value sits in a column chosen by its
 * ChartPropertyDataType. Add and Modify both run the same update-or-insert, Delete removes all
 * rows of a chart, and Get reads the rows back and converts each value to the property's CLR type.
 * Derived classes must supply GetTargetData and may override the other hooks.
 */
using System;
using System.Linq;
using System.Data;
using System.Reflection;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.CustomAttribute;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Models.Chart
{
    public abstract class ChartBaseOP : ManagerBase
    {
        /// <summary>
        /// 获取数据表格格式的数据
        /// </summary>
        /// <param name="entity">配置说明</param>
        public abstract DataTable GetTargetData(ChartItem entity);

        /// <summary>
        /// Adding and modifying both go through SaveProperties, which updates rows that already
        /// exist and inserts the rest. Calling this for a chart that already has stored properties
        /// therefore does not add a second row for those properties.
        /// </summary>
        public virtual void OtherInformationAdd(FIDbTransaction tran, ChartItem entity)
        {
            SaveProperties(tran, entity);
        }

        public virtual void OtherInformationDelete(FIDbTransaction tran, ChartItem entity)
        {
            // Removes every stored property row of the chart in one statement; the chart's own
            // record is not touched here.
            tran.ExecSQL("delete from ChartPropertyValue where ChartIID={0}", entity.IID);
        }

        public virtual void OtherInformationDelete(FIDbTransaction tran, string key)
        {
            // Same as the entity overload but takes the chart IID directly, for callers that have
            // no loaded ChartItem.
            tran.ExecSQL("delete from ChartPropertyValue where ChartIID={0}", key);
        }

        /// <summary>
        /// 获取与Chart相关的其它信息(字段的值)
        /// </summary>
        /// <param name="entity"></param>
        public virtual void OtherInformationGet(ChartItem entity)
        {
            // All rows for the chart are loaded once, then matched to each property in memory; a
            // property with no row keeps whatever value the entity already had.
            DataTable dt = FICDbAccess.GetDataTableBySQL("select * from ChartPropertyValue where ChartIID={0}", entity.IID);
            foreach (PropertyInfo pro in entity.GetType().GetProperties())
            {
                ChartPropertyAttribute cpa = GetChartPropertyAttribute(pro);
                if (cpa != null)
                {
                    // If several rows share a PropertyName, only the first one returned by Select
                    // is used.
                    DataRow[] rows = dt.Select(string.Format("PropertyName='{0}'", cpa.ChartPropertyName));
                    if (rows.Length > 0)
                    {
                        DataRow dr = rows[0];
                        ChartPropertyDataType pdt = cpa.DataType;
                        // An explicit DataType on the attribute wins; NotConfigured falls back to
                        // inferring it from the CLR type, so an Int32 property resolves to IntType
                        // and reads IntValue. LongStringType is never inferred, so it applies only
                        // when set on the attribute.
                        if (pdt == ChartPropertyDataType.NotConfigured)
                        {
                            pdt = ConvertToChartPropertyDataType(pro.PropertyType);
                        }
                        switch (pdt)
                        {
                            case ChartPropertyDataType.StringType:
                                SetPropertyValueByReflection(entity, dr["StringValue"], pro);
                                break;
                            case ChartPropertyDataType.IntType:
                                SetPropertyValueByReflection(entity, dr["IntValue"], pro);
                                break;
                            case ChartPropertyDataType.BoolType:
                                SetPropertyValueByReflection(entity, dr["BoolValue"], pro);
                                break;
                            case ChartPropertyDataType.DateTimeType:
                                SetPropertyValueByReflection(entity, dr["DateTimeValue"], pro);
                                break;
                            case ChartPropertyDataType.DecimalType:
                                SetPropertyValueByReflection(entity, dr["DecimalValue"], pro);
                                break;
                            case ChartPropertyDataType.LongStringType:
                                SetPropertyValueByReflection(entity, dr["LongStringValue"], pro);
                                break;
                            default:
                                // Reached for any ChartPropertyDataType member not listed above,
                                // because each member must map to a storage column here.
                                throw new Exception(string.Format("The chart's property type unhandled.  The type is {0}.", pdt.ToString()));
                        }
                    }
                }
            }
        }

        public virtual void OtherInformationModify(FIDbTransaction tran, ChartItem entity)
        {
            SaveProperties(tran, entity);
        }

        public virtual void AlterIID(ChartItem entity, string oldIID)
        {
            // An IID equal to the empty Guid's string form is replaced by a newly generated one;
            // any other value, including a string that is not a Guid, is kept unchanged.
            entity.IID = Guid.Empty.ToString().Equals(oldIID) ? Guid.NewGuid().ToString() : oldIID;
        }

        /// <summary>
        /// Does nothing in the base class; derived operations can override it to check an entity
        /// before saving.
        /// </summary>
        public virtual void SaveCheck(ChartItem entity)
        {

        }

        #region private method

        private void SaveProperties(FIDbTransaction tran, ChartItem entity)
        {
            // Existing rows are read once up front, so the update-or-insert choice for each
            // property rests on this snapshot, not on rows written earlier in the same loop.
            DataTable dt = FICDbAccess.GetDataTableBySQL("select * from ChartPropertyValue where ChartIID={0}", entity.IID);
            foreach (PropertyInfo pro in entity.GetType().GetProperties())
            {
                ChartPropertyAttribute cpa = GetChartPropertyAttribute(pro);
                if (cpa != null)
                {
                    //转化propertyDataType的值
                    ChartPropertyDataType propertyDataType = cpa.DataType;
                    if (propertyDataType == ChartPropertyDataType.NotConfigured)
                    {
                        propertyDataType = ConvertToChartPropertyDataType(pro.PropertyType);
                    }
                    // The column name is built from the enum member name with its "Type" suffix
                    // replaced by "Value", matching the columns read in OtherInformationGet;
                    // for example, IntType is written to the column named "IntValue".
                    string actualStroageColumns = propertyDataType.ToString().Replace("Type", "Value");
                    object value = pro.GetValue(entity, null);

                    if (dt.Select(string.Format("PropertyName='{0}'", cpa.ChartPropertyName)).Length != 0)
                    {
                        // The column name is formatted into the SQL text, while the value, chart
                        // IID and property name are passed as parameters. The doubled braces
                        // survive the first Format as {0}, {1} and {2} placeholders for ExecSQL.
                        tran.ExecSQL(string.Format("update ChartPropertyValue set {0} ={{0}} where ChartIID={{1}} and PropertyName={{2}}", actualStroageColumns),
                            value, entity.IID, cpa.ChartPropertyName);
                    }
                    else
                    {
                        DataRow dr = dt.NewRow();
                        dr["IID"] = Guid.NewGuid().ToString();
                        dr["ChartIID"] = entity.IID;
                        dr["PropertyName"] = cpa.ChartPropertyName;
                        // A new row gets a fresh Guid as its IID and receives the value only in
                        // the column for its data type; this statement sets no other value column.
                        tran.ExecSQL(string.Format("insert into ChartPropertyValue(IID,ChartIID,PropertyName,{0}) values({{0}},{{1}},{{2}},{{3}})", actualStroageColumns), Guid.NewGuid(), entity.IID, cpa.ChartPropertyName, value);
                    }
                }
            }
        }

        private ChartPropertyDataType ConvertToChartPropertyDataType(Type propertyType)
        {
            // Matching uses Type.Name in lower case, so only the short name counts. A
            // Nullable<int> property has the name Nullable`1 and falls to the default StringType,
            // as does any type not listed.
            switch (propertyType.Name.ToLower())
            {
                case "datetime":
                case "timespan":
                    return ChartPropertyDataType.DateTimeType;
                case "decimal":
                case "double":
                case "single":
                    return ChartPropertyDataType.DecimalType;
                case "int16":
                case "int32":
                case "int64":
                case "int":
                    return ChartPropertyDataType.IntType;
                case "string":
                case "sbyte":
                case "char":
                case "byte":
                case "guid":
                    return ChartPropertyDataType.StringType;
                case "boolean":
                case "bool":
                    return ChartPropertyDataType.BoolType;
                default:
                    return ChartPropertyDataType.StringType;
            }
        }

        /// <summary>
        /// 通过反射设置数据值
        /// </summary>
        /// <param name="dataRow"></param>
        /// <param name="entity"></param>
        /// <param name="pro"></param>
        /// <param name="propertyDataType"></param>
        private void SetDataRowValue(DataRow dataRow, object entity, PropertyInfo pro, ChartPropertyDataType propertyDataType)
        {
            switch (propertyDataType)
            {
                case ChartPropertyDataType.StringType:
                    dataRow["StringValue"] = pro.GetValue(entity, null);
                    break;
                case ChartPropertyDataType.IntType:
                    dataRow["IntValue"] = pro.GetValue(entity, null);
                    break;
                case ChartPropertyDataType.BoolType:
                    dataRow["BoolValue"] = pro.GetValue(entity, null);
                    break;
                case ChartPropertyDataType.DateTimeType:
                    DateTime dt = (DateTime)pro.GetValue(entity, null);
                    if (dt.Equals(DateTime.MinValue))
                    {
                        dt += TimeSpan.FromDays(1);
                    }
                    dataRow["DateTimeValue"] = dt;
                    break;
                case ChartPropertyDataType.DecimalType:
                    dataRow["DecimalValue"] = pro.GetValue(entity, null);
                    break;
                case ChartPropertyDataType.LongStringType:
                    dataRow["LongStringValue"] = pro.GetValue(entity, null);
                    break;
                default:
                    throw FIError.Exception(1694642182u);
            }
        }

        private static ChartPropertyAttribute GetChartPropertyAttribute(PropertyInfo propertyInfo)
        {
            ChartPropertyAttribute cpa = null;
            object[] obj1 = propertyInfo.GetCustomAttributes(typeof(ChartPropertyAttribute), true);
            // Attributes are searched with inheritance. A property with no ChartPropertyAttribute,
            // or with more than one, yields null and is skipped by both the load and the save
            // loops.
            if (obj1.Length == 1)
            {
                cpa = (ChartPropertyAttribute)obj1[0];
            }
            return cpa;
        }
        /// <summary>
        /// 通过反射为对象原始的属性赋值
        /// </summary>
        /// <param name="orignalObj"></param>
        /// <param name="value"></param>
        /// <param name="property"></param>
        private static void SetPropertyValueByReflection(object orignalObj, object value, PropertyInfo property)
        {
            // Assigns a database value to a property: an exact type match is set directly and
            // DBNull sets null. A Guid property is parsed from the value's text, and any other
            // type is converted with Convert.ChangeType.
            if (value.GetType() == property.PropertyType)
            {
                property.SetValue(orignalObj, value, null);
            }
            else
            {
                if (value.Equals(DBNull.Value))
                {
                    property.SetValue(orignalObj, null, null);
                }
                else
                {
                    if (property.PropertyType.Name == "Guid")
                    {
                        try
                        {
                            // If the text is not a valid Guid, the exception is swallowed and the
                            // property keeps its previous value.
                            Guid guid = new Guid(value.ToString());
                            property.SetValue(orignalObj, guid, null);
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else
                    {
                        try
                        {
                            // For example, an Int64 column value read into an Int32 property is
                            // converted here; if that fails, the value's string form is tried
                            // next.
                            value = Convert.ChangeType(value, property.PropertyType);
                        }
                        catch (Exception)
                        {
                            try
                            {
                                value = Convert.ChangeType(value.ToString(), property.PropertyType);
                            }
                            catch (Exception)
                            {

                            }
                        }
                        // If both conversions failed, value still holds the original database
                        // object when it is passed to SetValue.
                        property.SetValue(orignalObj, value, null);
                    }
                }
            }
        }

        #endregion
    }
}
