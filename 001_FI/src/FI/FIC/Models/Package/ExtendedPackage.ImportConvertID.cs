/*
 * For a package that IsThirdParty accepts, this code gives the exported objects in a DataSet new
 * GUIDs and rewrites the references to them. Each old-to-new pair is recorded in dtObjectID. Pairs
 * already in dtObjectID are loaded into a map keyed by object type and old id. Local delegates
 * look up or create pairs, and per-table handlers are queued into one multicast action that then
 * runs over that table's rows. MessageType is remapped before the other tables, the edited DataSet
 * goes to GetExportObjectData, and new pairs are saved in the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Newtonsoft.Json.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;

namespace FI.FIC.Models.Package
{
    /// <summary>
    /// 发行包方法扩展
    /// </summary>
    public static partial class ExtendedPackage
    {
        /// <summary>
        /// 跨环境导入的情况下，需要转换对象的IID
        /// </summary>
        /// <param name="pinfo">导入发行包信息</param>
        /// <param name="ds">乎导出对象</param>
        /// <param name="dtObjectID">记录转换关系的表</param>
        /// <param name="tran">数据库操作流</param>
        /// <returns>返回新导出的对象结果集</returns>
        public static DataSet ImportConvertID( PackageInfo pinfo, DataSet ds, DataTable dtObjectID, FISqlTransaction tran )
        {
            // With no package, or when IsThirdParty returns false, nothing is remapped: ds and
            // dtObjectID are left untouched and the caller gets null instead of export data.
            if( pinfo == null || !IsThirdParty( pinfo ) )
            {
                return null;
            }
            // Keys have the form "<type as int>.<old IID>", the same form GetObjectIID and
            // IsConvert build. This lets a pair already stored in dtObjectID be reused instead of
            // being generated again.
            IDictionary<string, Guid> mapID = new Dictionary<string, Guid>();

            //类型
            int indextype = dtObjectID.Columns.IndexOf( "ObjectType" );
            //原始值
            int indexold = dtObjectID.Columns.IndexOf( "OldObjectIID" );
            //新的对象值
            int indexnew = dtObjectID.Columns.IndexOf( "NewObjectIID" );

            //构造转换映射关系的表
            foreach( DataRow row in dtObjectID.Rows )
            {
                // The key is concatenated from raw cell values, so it only matches later lookups
                // when ObjectType holds the integer enum value and OldObjectIID prints as a Guid.
                // The NewObjectIID cell is unboxed as a Guid, so it must hold one. A type and
                // old-IID pair that appears twice in dtObjectID makes Dictionary.Add throw.
                mapID.Add( row[ indextype ] + "." + row[ indexold ], (Guid)row[ indexnew ] );
            }

            // Only GetObjectIID sets this, and only when it creates a new pair. At the end it
            // decides whether dtObjectID is written back through SaveDataTable.
            bool modified = false;
            //需要更新映射表的标识
            //得到新的对象ID的函数
            /// <summary>
            /// 获取新的对象ID
            /// </summary>
            Func<BusinessObjectType, object, DataRow, object> GetObjectIID = delegate( BusinessObjectType type, object id, DataRow changeRow )
            {
                //原始对象IID
                Guid oldid = ToGuid( id );
                //如果ID为空，则不做转换直接返回
                if( oldid == Guid.Empty )
                {
                    // The original object is returned, not the parsed Guid, so any value that
                    // ToGuid turns into Guid.Empty leaves the cell exactly as it was and creates
                    // no pair.
                    return id;
                }
                //前面加类型值，区分不同类型的对象可能映射到导入包里同一个IID的情况
                string key = (int)type + "." + oldid;
                //原始对象是否转换过
                Guid newID;
                // On a hit, every reference to the same typed object in any table gets the same
                // replacement. For example, the chart table's IID and a chartlanguage row's
                // ChartIID that both held G end up with the same new Guid N.
                if( !mapID.TryGetValue( key, out newID ) )
                {
                    //数据源或数据集可能是预制共享引擎，直接返回
                    if( type == BusinessObjectType.GlobalFilter ||
                        type == BusinessObjectType.Plugin )
                    {
                        // A GlobalFilter or Plugin id for which
                        // IsSystemDataSourceorGlobalFilterIID returns true, checked inside the
                        // current transaction, keeps its old id. Such ids are added neither to
                        // mapID nor to dtObjectID, so each later reference to them runs the check
                        // again.
                        if( IsSystemDataSourceorGlobalFilterIID( oldid, tran ) )
                        { return oldid; }
                    }

                    //原始对象未转换过，生成新的
                    newID = System.Guid.NewGuid();

                    // On a miss, the new row records the old and new id, the type as an int, and
                    // the package's Contructor value. Both names are filled by GetObjectName from
                    // the row being changed, which is why callers pass the row in.
                    DataRow row = dtObjectID.NewRow();
                    row[ "IID" ] = newID;
                    row[ "OldObjectIID" ] = oldid;
                    string oldName = "";
                    string newName = "";
                    GetObjectName( changeRow, ref oldName, ref newName );
                    row[ "OldObjectName" ] = oldName;
                    row[ "NewObjectIID" ] = newID;
                    row[ "NewObjectName" ] = newName;
                    row[ "ObjectType" ] = (int)type;
                    row[ "constructor" ] = pinfo.Contructor;
                    dtObjectID.Rows.Add( row );
                    // Adding the key at once means later references to the same typed id, in this
                    // table or in later ones, resolve to this Guid instead of creating another
                    // one.
                    mapID.Add( key, newID );
                    modified = true;
                }
                // The found and the newly created cases both return the new Guid. Only the
                // empty-id case and the system GlobalFilter/Plugin case return something else.
                return newID;
            };

            /// <summary>
            /// 判断表里是否有该IID的ID信息
            /// </summary>
            Func<BusinessObjectType, object, bool> IsConvert = delegate( BusinessObjectType type, object id )
            {
                // This only looks up a pair and never creates one. Chart-reference columns use it
                // to decide whether a value is a Message id. Message pairs already exist at that
                // point, either loaded from dtObjectID or created by the MessageType pass that
                // runs before the table loop.
                return mapID.ContainsKey( (int)type + "." + ToGuid( id ) );
            };

            // Holds the handlers queued for the current table only. After the switch it is invoked
            // once per row and set back to null, so no handler carries over to the next table.
            Action<DataRow> myActon = null;

            /// <summary>
            /// 按对象类型名称替换对象IID
            /// </summary>
            Action<string, DataTable, string> UpdateNewIID = delegate( string type, DataTable table, string fname )
            {
                // A missing column queues nothing. The queued handler hands the type name, the
                // cell and mapID to GetNewIID. dtObjectID is not passed to it and modified is not
                // set on this path, so this path never triggers the final SaveDataTable.
                int fieldIndex = table.Columns.IndexOf( fname );
                if( fieldIndex >= 0 )
                {
                    // fieldIndex and type are captured per call, so several UpdateNewIID calls on
                    // one table each keep their own column and name.
                    Action<DataRow> valueSet = delegate( DataRow r )
                    {
                        r[ fieldIndex ] = GetNewIID( type, r[ fieldIndex ], mapID );
                    };
                    myActon += valueSet;
                }
            };

            /// <summary>
            /// 替换对象IID
            /// </summary>
            Action<BusinessObjectType, DataTable, string, bool> UpdateIID = delegate( BusinessObjectType type, DataTable table, string fname, bool ispk )
            {
                // Queues a handler that remaps the column through GetObjectIID. It skips rows
                // whose flags say the value is already mapped, and values that match the listed
                // fixed DataSource ids. A missing column queues nothing.
                int fieldIndex = table.Columns.IndexOf( fname );
                if( fieldIndex >= 0 )
                {
                    Action<DataRow> valueSet = delegate( DataRow r )
                    {
                        //表的IsMapped字段
                        bool areadytrue = false;
                        // The IsMapped flag is considered only when ConnectionID of the datatable
                        // table is remapped as a DataSource. For every other table, column or
                        // type, this first check stays false.
                        if( type == BusinessObjectType.DataSource &&
                            table.TableName.Equals( "datatable", StringComparison.OrdinalIgnoreCase ) &&
                            fname.Equals( "ConnectionID", StringComparison.OrdinalIgnoreCase ) &&
                            table.Columns.IndexOf( "IsMapped" ) >= 0 )
                        {
                            areadytrue = true;
                        }
                        if( areadytrue )
                        {
                            // A true IsMapped cell leaves the connection reference as it is.
                            // Convert.ToBoolean throws on a DBNull cell, so the column must be
                            // filled on every row.
                            areadytrue = areadytrue &&
                            Convert.ToBoolean( r[ table.Columns.IndexOf( "IsMapped" ) ] );
                        }
                        //ValueTableFieldDescription。ValueObject是否映射
                        int indexvalueismap = table.Columns.IndexOf( "Ismapped" + fname );
                        // A column named "Ismapped" plus the field name replaces the result above
                        // instead of combining with it. Its true value skips only non-key columns
                        // (ispk false). For example, with IsmappedValueObject true, ValueObject
                        // keeps its value, while an IID column passed with ispk true is not
                        // skipped by this flag.
                        if( indexvalueismap >= 0 )
                        {
                            areadytrue = Convert.ToBoolean( r[ indexvalueismap ] ) && !ispk;
                        }

                        // Returning here happens before any lookup, so a value marked as mapped
                        // never creates a pair in dtObjectID.
                        if( areadytrue ) { return; }

                        string vl = r[ fieldIndex ].ToString();
                        // For DataSource references, these fixed identifiers are never remapped.
                        // The check compares the cell's text without regard to case, so a Guid
                        // cell and a string cell are treated alike.
                        if( type == BusinessObjectType.DataSource &&
                                    ( string.Equals( vl, "00000000-0000-0000-0000-000000000004", StringComparison.OrdinalIgnoreCase )
                                     || string.Equals( vl, "00000000-0000-0000-0000-000000000005", StringComparison.OrdinalIgnoreCase )
                                     || string.Equals( vl, "00000000-0000-0000-0000-000000000006", StringComparison.OrdinalIgnoreCase )
                                     || string.Equals( vl, "00000000-0000-0000-0000-000000000007", StringComparison.OrdinalIgnoreCase )
                                     || string.Equals( vl, "00000000-0000-0000-0000-000000001000", StringComparison.OrdinalIgnoreCase )
                                     ) ) { return; }
                        // The whole row is passed so that a newly created pair can take its names
                        // from it.
                        r[ fieldIndex ] = GetObjectIID( type, r[ fieldIndex ], r );
                    };
                    myActon += valueSet;
                }
            };

            //如果有消息类型表，先替换掉该表的ID
            int index = ds.Tables.IndexOf( "MessageType" );
            // MessageType IIDs are converted before the main loop. This ensures their pairs exist
            // when drilldown, chartparamvalue and chartfilter rows call IsConvert to decide
            // whether ChartIID holds a Message or a Chart. The index variable set here is reused
            // by many cases below and again after the loop.
            if( index >= 0 )
            {
                DataTable mt = ds.Tables[ index ];
                int indexIID = mt.Columns.IndexOf( "IID" );
                if( indexIID >= 0 )
                {
                    foreach( DataRow row in mt.Rows )
                    {
                        // This runs directly instead of being queued, so these rows already carry
                        // their new IIDs when the loop reaches this table again under the
                        // messagetype case.
                        row[ indexIID ] = GetObjectIID( BusinessObjectType.Message, row[ indexIID ], row );
                    }
                }
            }

            ///循环遍历所有表，替换ID
            foreach( DataTable table in ds.Tables )
            {
                // Table names are matched in lower case. A table with no case here gets no
                // handlers and keeps all its ids. Tables are handled in the DataSet's order, and a
                // GetNewIID call only sees the pairs added to mapID by that point.
                switch( table.TableName.ToLower() )
                {
                    case "workspace":
                        // ispk true marks the table's own key column. It matters only where an
                        // "Ismapped" plus column-name flag exists, which it then overrides.
                        UpdateIID( BusinessObjectType.Workspace, table, "IID", true );
                        break;
                    case "workspacelanguage":
                        // The row's own IID goes through GetNewIID under the table's lower-case
                        // name, while WorkSpaceIID goes through the typed Workspace map shared
                        // with the workspace table.
                        UpdateNewIID( "workspacelanguage", table, "IID" );
                        UpdateIID( BusinessObjectType.Workspace, table, "WorkSpaceIID", false );
                        break;
                    case "workspacepivot":
                        UpdateNewIID( "workspacepivot", table, "IID" );
                        UpdateIID( BusinessObjectType.Workspace, table, "WorkSpaceIID", false );
                        UpdateIID( BusinessObjectType.Plugin, table, "DataSoruceIID", false );
                        break;
                    case "workspacepivotlanguage":
                        UpdateNewIID( "workspacepivotlanguage", table, "IID" );
                        // The reference to a workspace pivot uses the name workspacepivot, the
                        // same name that the workspacepivot table passes for its own IID.
                        UpdateNewIID( "workspacepivot", table, "WorkspacePivotIID" );
                        break;
                    case "workspacepivotrelation":
                        UpdateNewIID( "workspacepivotrelation", table, "IID" );
                        UpdateNewIID( "workspacepivot", table, "WorkspacePivotIID" );
                        UpdateIID( BusinessObjectType.Board, table, "BoardIID", false );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        UpdateIID( BusinessObjectType.ChartPivot, table, "ChartPivotIID", false );
                        UpdateIID( BusinessObjectType.BoardPivot, table, "BoardPivotIID", false );
                        break;
                    case "wspboard":
                        // Called with a null type name. No other case in this switch passes the
                        // name wspboard for a reference column.
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Workspace, table, "WSPID", false );
                        UpdateIID( BusinessObjectType.Board, table, "BoardID", false );
                        break;
                    case "chartsort":
                        UpdateNewIID( null, table, "IID" );
                        // The IID and ChartIID handlers are queued before the block below. If a
                        // column is missing, the break leaves the switch, but those queued
                        // handlers still run after it.
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        {
                            // index is the shared local, and the handler captures the variable,
                            // not its value. This is correct only because the handler runs at the
                            // end of this same table's iteration, before index is assigned again.
                            index = table.Columns.IndexOf( "SortType" );
                            if( index < 0 ) { break; }
                            int indexObjectIID = table.Columns.IndexOf( "ObjectIID" );
                            if( indexObjectIID < 0 ) { break; }
                            Action<DataRow> valueSet = delegate( DataRow r )
                            {
                                // SortType picks the typed map for ObjectIID: Chart as Chart, Y as
                                // ChartXY, and Pivot as ChartPivot. Any other sort type leaves
                                // ObjectIID as it is.
                                switch( (SortType)Convert.ToInt32( r[ index ] ) )
                                {
                                    case SortType.Chart:
                                        r[ indexObjectIID ] = GetObjectIID( BusinessObjectType.Chart, r[ indexObjectIID ], r );
                                        break;
                                    case SortType.Y:
                                        r[ indexObjectIID ] = GetObjectIID( BusinessObjectType.ChartXY, r[ indexObjectIID ], r );
                                        break;
                                    case SortType.Pivot:
                                        r[ indexObjectIID ] = GetObjectIID( BusinessObjectType.ChartPivot, r[ indexObjectIID ], r );
                                        break;
                                }
                            };
                            myActon += valueSet;
                        }
                        break;
                    case "drilldown":
                        UpdateNewIID( "drilldown", table, "IID" );
                        // ChartIID here is remapped as a Message when a Message pair already
                        // exists for that old id. Otherwise it is remapped as a Chart, and a Chart
                        // pair is created if none exists.
                        index = table.Columns.IndexOf( "ChartIID" );
                        if( index >= 0 )
                        {
                            Action<DataRow> valueSet = delegate( DataRow r )
                            {
                                r[ index ] = GetObjectIID( IsConvert( BusinessObjectType.Message, r[ index ] ) ? BusinessObjectType.Message : BusinessObjectType.Chart, r[ index ], r );
                            };
                            myActon += valueSet;
                        }
                        // DestChartIID is always treated as a Chart, without the Message check
                        // applied to ChartIID.
                        UpdateIID( BusinessObjectType.Chart, table, "DestChartIID", false );
                        break;
                    case "datatable":
                        // The own key is queued first, then ConnectionID as a DataSource. This is
                        // the one combination for which UpdateIID reads the row's IsMapped flag.
                        UpdateIID( BusinessObjectType.DataTable, table, "IID", true );
                        UpdateIID( BusinessObjectType.DataSource, table, "ConnectionID", false );
                        break;
                    case "snapshots":
                        // ID and SnapshotID share the Snapshot map, so a SnapshotID equal to some
                        // row's old ID receives that row's new ID.
                        UpdateIID( BusinessObjectType.Snapshot, table, "ID", true );
                        UpdateIID( BusinessObjectType.Snapshot, table, "SnapshotID", false );
                        UpdateIID( BusinessObjectType.DataTable, table, "SourceDT", false );
                        break;
                    case "datatablecacheschedule":
                        UpdateIID( BusinessObjectType.DataSource, table, "ConnectionIID", false );
                        break;
                    case "datatableclassrelation":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.DataTable, table, "DataTableIID", false );
                        break;
                    case "dataconnection":
                        // The DataSource map for connection ids is shared with
                        // datatable.ConnectionID, datatablecacheschedule.ConnectionIID and
                        // plugindatatable.ConnectionIID.
                        UpdateIID( BusinessObjectType.DataSource, table, "IID", true );
                        break;
                    case "boardlanguage":
                        UpdateNewIID( "boardlanguage", table, "IID" );
                        UpdateIID( BusinessObjectType.Board, table, "BoardIID", false );
                        break;
                    case "chartlanguage":
                        UpdateNewIID( "chartlanguage", table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    case "chartxyz":
                        // The ChartXY map filled by this IID is also used by
                        // scattertargetstructure, chartsort Y rows, chartpropertyvalue DefaultYIID
                        // and drilldown PivotIID values.
                        UpdateIID( BusinessObjectType.ChartXY, table, "IID", true );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    case "scattertargetstructure":
                        // TargetYIID is passed as a key column, so an "Ismapped" flag for it would
                        // not cause it to be skipped.
                        UpdateIID( BusinessObjectType.ChartXY, table, "TargetYIID", true );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    case "freechartcell":
                        UpdateIID( BusinessObjectType.FreeChartCell, table, "IID", true );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );

                        // Unlike the queued handlers, this loop runs immediately, before the IID
                        // and ChartIID handlers queued above are applied at the end of this
                        // iteration.
                        index = table.Columns.IndexOf( "CellValue" );
                        if( index < 0 ) { break; }
                        foreach( DataRow row in table.Rows )
                        {
                            int type = Convert.ToInt32( row[ "CellType" ] );
                            // Only cells with CellType 1 are rewritten, and the text before the
                            // first dot is treated as a data table id. For example, "G.Amount"
                            // splits into G and Amount. G is mapped as a DataTable to N, and
                            // FICUtility.Replace is applied with G as the text to find and N as
                            // its replacement.
                            if( 1 == type )
                            {
                                string[] values = row[ "CellValue" ].ToString().Split( '.' );
                                object tableID = GetObjectIID( BusinessObjectType.DataTable, values[ 0 ], row );
                                row[ "CellValue" ] = FICUtility.Replace( row[ "CellValue" ].ToString(), values[ 0 ], tableID.ToString() );

                            }
                        }
                        break;
                    case "freechartrow":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    case "charttotalrow":
                        UpdateNewIID( "charttotalrow", table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    case "messagefilter":
                        UpdateIID( BusinessObjectType.Message, table, "MessageIID", false );
                        break;
                    case "messageparams":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Message, table, "MessageID", false );
                        break;
                    case "tablerelation":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.DataTable, table, "MasterTableIID", false );
                        UpdateIID( BusinessObjectType.DataTable, table, "RelationTableIID", false );
                        break;
                    case "plugincaption":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Plugin, table, "PluginIID", false );
                        break;
                    case "board":
                        // The Board map is shared with every BoardIID and BoardID reference in the
                        // cases above and below.
                        UpdateIID( BusinessObjectType.Board, table, "IID", true );
                        break;
                    case "chart":
                        // The Chart map is shared with every ChartIID reference, and with ChartIID
                        // values that IsConvert does not find as a Message.
                        UpdateIID( BusinessObjectType.Chart, table, "IID", true );
                        break;
                    case "chartcontainer":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Board, table, "BoardID", false );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    // chartpivotdata has a case but queues no handlers, so its columns keep their
                    // values.
                    case "chartpivotdata":
                        break;
                    case "boardpivot":
                        UpdateIID( BusinessObjectType.BoardPivot, table, "IID", true );
                        UpdateIID( BusinessObjectType.Board, table, "BoardIID", false );
                        break;
                    case "chartpivot":
                        // PivotRelation refers to another chart pivot, so it uses the same
                        // ChartPivot map as the IID column and resolves to that pivot's new id.
                        UpdateIID( BusinessObjectType.ChartPivot, table, "IID", true );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        UpdateIID( BusinessObjectType.DataTable, table, "ParamDTIID", false );
                        UpdateIID( BusinessObjectType.ChartPivot, table, "PivotRelation", false );
                        break;
                    case "drilldowny":
                        UpdateNewIID( null, table, "IID" );
                        // DrillDownIID uses the name drilldown, the same name the drilldown table
                        // passes for its own IID.
                        UpdateNewIID( "drilldown", table, "DrillDownIID" );
                        {
                            index = table.Columns.IndexOf( "DestYCaption" );
                            int indexmap = table.Columns.IndexOf( "Map" );
                            // If either column is missing, the break leaves the switch, and the
                            // two IID handlers queued above still run.
                            if( index < 0 || indexmap < 0 ) { break; }
                            foreach( DataRow row in table.Rows )
                            {
                                // IsFixedString counts as true when its text is "true" in any case
                                // or "1". Every other value, including an empty cell, takes the
                                // Map branch.
                                if( row[ "IsFixedString" ].ToString().Equals( "true", StringComparison.OrdinalIgnoreCase ) ||
                                    row[ "IsFixedString" ].ToString().Equals( "1", StringComparison.OrdinalIgnoreCase ) )
                                {
                                    Guid temp = Guid.Empty;
                                    // new Guid throws on text that is not a Guid. The empty catch
                                    // turns that into Guid.Empty, so a caption that is plain text
                                    // is left as written.
                                    try
                                    {
                                        temp = new Guid( row[ index ].ToString() );
                                    }
                                    catch
                                    {
                                    }
                                    if( temp != Guid.Empty )
                                    {
                                        // The type name given to GetNewIID is the ChartXY enum
                                        // value written as digits, the same form that begins the
                                        // typed map keys.
                                        row[ index ] = GetNewIID( ( (int)BusinessObjectType.ChartXY ).ToString(), row[ index ], mapID );
                                    }
                                }
                                else
                                {
                                    // The Map text and the map are handed to
                                    // ProcessMapValueByNewChartYIID, and its result replaces the
                                    // cell.
                                    row[ indexmap ] = ProcessMapValueByNewChartYIID( row[ indexmap ].ToString(), mapID );
                                }
                            }
                        }
                        break;
                    case "chartextensiony":
                        UpdateNewIID( null, table, "IID" );
                        // The extension reference uses the name chartextensioncolumn. The
                        // DestYCaption and Map handling below follows the same rules as the
                        // drilldowny case.
                        UpdateNewIID( "chartextensioncolumn", table, "ChartExtensionIID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        {
                            index = table.Columns.IndexOf( "DestYCaption" );
                            int indexmap = table.Columns.IndexOf( "Map" );
                            // A missing DestYCaption or Map column ends the case, but the three
                            // handlers queued above still run.
                            if( index < 0 || indexmap < 0 ) { break; }
                            foreach( DataRow row in table.Rows )
                            {
                                if( row[ "IsFixedString" ].ToString().Equals( "true", StringComparison.OrdinalIgnoreCase ) ||
                                    row[ "IsFixedString" ].ToString().Equals( "1", StringComparison.OrdinalIgnoreCase ) )
                                {
                                    Guid temp = Guid.Empty;
                                    try
                                    {
                                        temp = new Guid( row[ index ].ToString() );
                                    }
                                    catch
                                    {
                                    }
                                    if( temp != Guid.Empty )
                                    {
                                        row[ index ] = GetNewIID( ( (int)BusinessObjectType.ChartXY ).ToString(), row[ index ], mapID );
                                    }
                                }
                                else
                                {
                                    row[ indexmap ] = ProcessMapValueByNewChartYIID( row[ indexmap ].ToString(), mapID );
                                }
                            }
                        }
                        break;
                    case "messagekey":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Message, table, "MessageID", false );
                        break;
                    case "tablefield":
                        UpdateIID( BusinessObjectType.TableField, table, "IID", true );
                        UpdateIID( BusinessObjectType.DataTable, table, "DataTableID", false );
                        UpdateIID( BusinessObjectType.Plugin, table, "PluginIID", false );
                        break;
                    case "multilevelfield":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.TableField, table, "TableFieldIID", false );
                        break;
                    case "lookupdata":
                        UpdateIID( BusinessObjectType.Plugin, table, "LDSID", false );
                        break;
                    case "boardpivotlanguage":
                        UpdateNewIID( "boardpivotlanguage", table, "IID" );
                        UpdateIID( BusinessObjectType.BoardPivot, table, "BoardPivotIID", false );
                        UpdateIID( BusinessObjectType.Board, table, "BoardIID", false );
                        break;
                    case "chartpivotlanguage":
                        UpdateNewIID( "chartpivotlanguage", table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        UpdateIID( BusinessObjectType.ChartPivot, table, "ChartPivotIID", false );
                        break;
                    case "chartpropertyvalue":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        {
                            // StringValue holds different kinds of ids depending on PropertyName,
                            // so a single handler chooses the map row by row.
                            index = table.Columns.IndexOf( "PropertyName" );
                            if( index < 0 ) { break; }
                            int indexPropertyValue = table.Columns.IndexOf( "StringValue" );
                            if( indexPropertyValue < 0 ) { break; }
                            Action<DataRow> valueSet = delegate( DataRow r )
                            {
                                // PropertyName is compared in lower case. DataTableIID,
                                // DefaultYIID and ColorScheme go through the typed maps, and
                                // DefaultDrillDown goes through GetNewIID with the drilldown name.
                                // Any other property keeps its value.
                                switch( r[ index ].ToString().ToLower() )
                                {
                                    case "datatableiid":
                                        r[ indexPropertyValue ] = GetObjectIID( BusinessObjectType.DataTable, r[ indexPropertyValue ], r );
                                        break;
                                    case "defaultyiid":
                                        r[ indexPropertyValue ] = GetObjectIID( BusinessObjectType.ChartXY, r[ indexPropertyValue ], r );
                                        break;
                                    case "defaultdrilldown":
                                        r[ indexPropertyValue ] = GetNewIID( "drilldown", r[ indexPropertyValue ], mapID );
                                        break;
                                    case "colorscheme":
                                        r[ indexPropertyValue ] = GetObjectIID( BusinessObjectType.ColorScheme, r[ indexPropertyValue ], r );
                                        break;
                                }
                            };
                            myActon += valueSet;
                        }
                        break;
                    case "chartdynamicycolor":
                        UpdateNewIID( null, table, "IID" );
                        // ProportionIID uses the name chartdynamicyproportion, the same name that
                        // table passes for its own IID.
                        UpdateNewIID( "chartdynamicyproportion", table, "ProportionIID" );
                        break;
                    case "chartdynamicydata":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    case "chartdynamicydatacomposition":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    case "chartgaugedynamicy":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        // YIID goes through GetNewIID under the name chartxyz, not through the
                        // ChartXY typed map used by the chartxyz table's own IID.
                        UpdateNewIID( "chartxyz", table, "YIID" );
                        break;
                    case "boardchartpivot":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.BoardPivot, table, "BoardPivotIID", false );
                        UpdateIID( BusinessObjectType.ChartPivot, table, "ChartPivotIID", false );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    case "chartxylanguage":
                        UpdateNewIID( "chartxylanguage", table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        UpdateIID( BusinessObjectType.ChartXY, table, "ChartXYIID", false );
                        break;
                    case "chartparamvalue":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.DataTable, table, "DataTableIID", false );
                        {
                            index = table.Columns.IndexOf( "ChartIID" );
                            if( index < 0 ) { break; }
                            Action<DataRow> valueSet = delegate( DataRow r )
                            {
                                // ChartIID here follows the same rule as in drilldown: it is a
                                // Message if a Message pair exists for the old id, and otherwise a
                                // Chart.
                                r[ index ] = GetObjectIID( IsConvert( BusinessObjectType.Message, r[ index ] ) ? BusinessObjectType.Message : BusinessObjectType.Chart, r[ index ], r );
                            };
                            myActon += valueSet;
                        }
                        break;
                    case "freechartcolumn":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    case "drilldownforurl":
                        UpdateNewIID( "drilldownforurl", table, "IID" );
                        UpdateNewIID( "drilldown", table, "DrillDownIID" );
                        break;
                    case "drilldowndetail":
                        UpdateNewIID( null, table, "IID" );
                        UpdateNewIID( "drilldown", table, "DrillDownIID" );

                        index = table.Columns.IndexOf( "DrilldownValueMode" );
                        if( index >= 0 )
                        {
                            foreach( DataRow row in table.Rows )
                            {
                                // DrilldownValueMode decides what PivotIID refers to. A mode of
                                // 6000 or above maps it as a ChartXY, and a lower mode maps it as
                                // a ChartPivot. For example, mode 6001 goes to ChartXY and mode 12
                                // goes to ChartPivot. Cells whose text equals Guid.Empty's text
                                // are left alone.
                                if( Convert.ToInt32( row[ index ] ) >= 6000 )
                                {
                                    if( !row[ "PivotIID" ].ToString().Equals( Guid.Empty.ToString() ) )
                                    {
                                        row[ "PivotIID" ] = GetObjectIID( BusinessObjectType.ChartXY, row[ "PivotIID" ], row );
                                    }
                                }
                                else
                                {
                                    if( !row[ "PivotIID" ].ToString().Equals( Guid.Empty.ToString() ) )
                                    {
                                        row[ "PivotIID" ] = GetObjectIID( BusinessObjectType.ChartPivot, row[ "PivotIID" ], row );
                                    }
                                }
                            }
                        }
                        index = table.Columns.IndexOf( "DrilldownValue" );
                        if( index < 0 ) { break; }
                        foreach( DataRow row in table.Rows )
                        {
                            // GetDrillDownSrc classifies the mode. Expression values receive both
                            // replacements, pivot first and then Y. The Y, X, value and data-table
                            // sources receive only the Y replacement, and ChartPivot receives only
                            // the pivot one. Any other source is left unchanged.
                            switch( GetDrillDownSrc( Convert.ToInt32( row[ "DrilldownValueMode" ] ) ) )
                            {
                                case EDrilldownSrc.Expression:
                                    row[ index ] = ProcessValueReplaceByNewChartPivotIID( row[ index ].ToString(), mapID );
                                    row[ index ] = ProcessValueReplaceByNewChartYIID( row[ index ].ToString(), mapID );
                                    break;
                                case EDrilldownSrc.ChartY:
                                case EDrilldownSrc.ChartX:
                                case EDrilldownSrc.ChartValue:
                                case EDrilldownSrc.DataTableField:
                                case EDrilldownSrc.DataTableFilter:
                                case EDrilldownSrc.DataTableLevelFilter:
                                    row[ index ] = ProcessValueReplaceByNewChartYIID( row[ index ].ToString(), mapID );
                                    break;
                                case EDrilldownSrc.ChartPivot:
                                    row[ index ] = ProcessValueReplaceByNewChartPivotIID( row[ index ].ToString(), mapID );
                                    break;
                            }
                        }
                        break;
                    case "drilldownurlparamvalues":
                        UpdateNewIID( "drilldownforurl", table, "IID" );
                        index = table.Columns.IndexOf( "ParamExpression" );
                        if( index < 0 ) { break; }
                        foreach( DataRow row in table.Rows )
                        {
                            // Each ParamExpression is rewritten immediately, with pivot ids first
                            // and then Y ids, each pass taking the output of the one before.
                            row[ index ] = ProcessValueReplaceByNewChartPivotIID( row[ index ].ToString(), mapID );
                            row[ index ] = ProcessValueReplaceByNewChartYIID( row[ index ].ToString(), mapID );
                        }
                        break;
                    case "drilldownfilter":
                        UpdateNewIID( null, table, "IID" );
                        UpdateNewIID( "drilldown", table, "DrillDownIID" );
                        // The column is looked up by the name Expresion. Each row's text receives
                        // the pivot replacement and then the Y replacement.
                        index = table.Columns.IndexOf( "Expresion" );
                        if( index < 0 ) { break; }
                        foreach( DataRow row in table.Rows )
                        {
                            row[ index ] = ProcessValueReplaceByNewChartPivotIID( row[ index ].ToString(), mapID );
                            row[ index ] = ProcessValueReplaceByNewChartYIID( row[ index ].ToString(), mapID );
                        }
                        break;
                    case "favoritecontent":
                        UpdateNewIID( null, table, "IID" );
                        // FavoritesTypeIID uses the name favoriteitem, the same name the
                        // favoriteitem table passes for its own IID.
                        UpdateNewIID( "favoriteitem", table, "FavoritesTypeIID" );
                        break;
                    case "favoriteitem":
                        UpdateNewIID( "favoriteitem", table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    case "originalobjects":
                        {
                            // Each row carries its own ObjectType, so the map type comes from the
                            // row itself. The cast unboxes the cell and succeeds only when it
                            // holds the enum's underlying type.
                            index = table.Columns.IndexOf( "ObjectId" );
                            if( index < 0 ) { break; }
                            int indexObjectType = table.Columns.IndexOf( "ObjectType" );
                            if( indexObjectType < 0 ) { break; }
                            Action<DataRow> valueSet = delegate( DataRow r )
                            {
                                r[ index ] = GetObjectIID( (BusinessObjectType)r[ indexObjectType ], r[ index ], r );
                            };
                            myActon += valueSet;
                        }
                        break;
                    case "plugindatatable":
                        UpdateIID( BusinessObjectType.PluginDataTable, table, "IID", true );
                        UpdateIID( BusinessObjectType.DataSource, table, "ConnectionIID", false );
                        break;
                    case "chartdynamicyproportion":
                        UpdateNewIID( "chartdynamicyproportion", table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    case "chartfilter":
                        UpdateNewIID( null, table, "IID" );
                        // The IID handler is queued before this check, so it still runs when
                        // ChartIID is missing.
                        index = table.Columns.IndexOf( "ChartIID" );
                        if( index < 0 ) { break; }
                        {
                            Action<DataRow> valueSet = delegate( DataRow r )
                            {
                                // As in drilldown, a ChartIID with a Message pair stays in the
                                // Message map, and any other ChartIID is mapped as a Chart.
                                r[ index ] = GetObjectIID( IsConvert( BusinessObjectType.Message, r[ index ] ) ? BusinessObjectType.Message : BusinessObjectType.Chart, r[ index ], r );
                            };
                            myActon += valueSet;
                        }
                        break;
                    case "colorscheme":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.ColorScheme, table, "SchemeIID", false );
                        break;
                    case "messagetype":
                        // This second pass over MessageType handles only DataTableID and
                        // DrillDownID, because its IID was already converted before the loop.
                        // DrillDownID is mapped as a Chart.
                        UpdateIID( BusinessObjectType.DataTable, table, "DataTableID", false );
                        UpdateIID( BusinessObjectType.Chart, table, "DrillDownID", false );
                        break;
                    case "tableparams":
                        // IID, ParentParamIID and ParamRelation share the Multilevelfield map, so
                        // a parent or relation reference receives the same new id as the row it
                        // points at.
                        UpdateIID( BusinessObjectType.Multilevelfield, table, "IID", true );
                        UpdateIID( BusinessObjectType.DataTable, table, "DTIID", false );
                        UpdateIID( BusinessObjectType.DataTable, table, "ParentDTIID", false );
                        UpdateIID( BusinessObjectType.Plugin, table, "DataSourceID", false );
                        UpdateIID( BusinessObjectType.Multilevelfield, table, "ParentParamIID", false );
                        UpdateIID( BusinessObjectType.Multilevelfield, table, "ParamRelation", false );
                        break;
                    case "tablefilter":
                        UpdateIID( BusinessObjectType.Tablefilter, table, "IID", true );
                        UpdateIID( BusinessObjectType.DataTable, table, "DataTableID", false );
                        UpdateIID( BusinessObjectType.Plugin, table, "PluginID", false );
                        // GlobalFilterID goes through the GlobalFilter map, so an id for which the
                        // system check in GetObjectIID returns true keeps its old value.
                        UpdateIID( BusinessObjectType.GlobalFilter, table, "GlobalFilterID", false );
                        break;
                    case "globalfilter":
                        // The own IID is mapped as a GlobalFilter, so rows whose id passes the
                        // system check keep their id here too, consistent with the references in
                        // tablefilter.
                        UpdateIID( BusinessObjectType.GlobalFilter, table, "IID", true );
                        UpdateIID( BusinessObjectType.Plugin, table, "PluginID", false );
                        break;
                    case "chartgaugedynamicdata":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        UpdateNewIID( "chartxyz", table, "YIID" );
                        break;
                    case "chartaggregatelanguage":
                        UpdateNewIID( "chartaggregatelanguage", table, "IID" );
                        UpdateNewIID( "charttotalrowcolumnobject", table, "ChartAggregateIID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    case "freechartcelllanguage":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.FreeChartCell, table, "CellIID", false );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    case "freechartcelldatafilter":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        UpdateIID( BusinessObjectType.FreeChartCell, table, "CellIID", false );
                        break;
                    case "freechartcellcolorfilter":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        UpdateIID( BusinessObjectType.FreeChartCell, table, "CellIID", false );
                        UpdateIID( BusinessObjectType.FreeChartCell, table, "FilterCellIID", false );
                        break;
                    case "scatterplotstyle":
                        // The ScatterPlotStyle map filled here also serves
                        // scatterplotfilter.ScatterStyleIID.
                        UpdateIID( BusinessObjectType.ScatterPlotStyle, table, "IID", true );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        break;
                    case "scatterplotfilter":
                        UpdateNewIID( "scatterplotfilter", table, "IID" );
                        UpdateIID( BusinessObjectType.ScatterPlotStyle, table, "ScatterStyleIID", false );
                        break;
                    case "subscribemessage":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Message, table, "MessageID", false );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartID", false );
                        break;
                    case "plugindataimport":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.Plugin, table, "PluginIID", false );
                        break;
                    case "charttotalrowcolumn":
                        UpdateNewIID( "charttotalrowcolumn", table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        UpdateNewIID( "charttotalrow", table, "RowIID" );
                        break;
                    case "transformationtable":
                        // The name passed here is TransformationTable in mixed case. The
                        // ContactIID columns of transformationcolumn and transformationrowvalue
                        // use the same spelling.
                        UpdateNewIID( "TransformationTable", table, "IID" );
                        UpdateIID( BusinessObjectType.DataTable, table, "ContactIID", false );
                        UpdateIID( BusinessObjectType.DataTable, table, "SelectedDataTableIID", false );
                        break;
                    case "transformationcolumn":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.DataTable, table, "DTIID", false );
                        UpdateNewIID( "TransformationTable", table, "ContactIID" );
                        break;
                    case "transformationrowvalue":
                        UpdateNewIID( null, table, "IID" );
                        UpdateIID( BusinessObjectType.DataTable, table, "DTIID", false );
                        UpdateNewIID( "TransformationTable", table, "ContactIID" );
                        break;
                    case "chartextensioncolumn":
                        UpdateNewIID( "chartextensioncolumn", table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        UpdateIID( BusinessObjectType.Chart, table, "DestChartIID", false );
                        break;
                    case "chartextensioncolumnlanguage":
                        // The IID of this table is passed under the name chartextensioncolumn, not
                        // under a name of its own.
                        UpdateNewIID( "chartextensioncolumn", table, "IID" );
                        break;
                    case "chartextensiondetail":
                        UpdateNewIID( null, table, "IID" );
                        UpdateNewIID( "chartextensioncolumn", table, "ChartExtensionIID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );

                        index = table.Columns.IndexOf( "DrilldownValueMode" );
                        if( index >= 0 )
                        {
                            foreach( DataRow row in table.Rows )
                            {
                                // PivotIID follows the same mode split as in drilldowndetail: 6000
                                // and above maps as ChartXY, and below maps as ChartPivot.
                                if( Convert.ToInt32( row[ index ] ) >= 6000 )
                                {
                                    if( !row[ "PivotIID" ].ToString().Equals( Guid.Empty.ToString() ) )
                                    {
                                        row[ "PivotIID" ] = GetObjectIID( BusinessObjectType.ChartXY, row[ "PivotIID" ], row );
                                    }
                                }
                                else
                                {
                                    if( !row[ "PivotIID" ].ToString().Equals( Guid.Empty.ToString() ) )
                                    {
                                        row[ "PivotIID" ] = GetObjectIID( BusinessObjectType.ChartPivot, row[ "PivotIID" ], row );
                                    }
                                }
                            }
                        }
                        index = table.Columns.IndexOf( "DrilldownValue" );
                        if( index < 0 ) { break; }
                        foreach( DataRow row in table.Rows )
                        {
                            // DrilldownValue is rewritten by source kind exactly as in
                            // drilldowndetail.
                            switch( GetDrillDownSrc( Convert.ToInt32( row[ "DrilldownValueMode" ] ) ) )
                            {
                                case EDrilldownSrc.Expression:
                                    row[ index ] = ProcessValueReplaceByNewChartPivotIID( row[ index ].ToString(), mapID );
                                    row[ index ] = ProcessValueReplaceByNewChartYIID( row[ index ].ToString(), mapID );
                                    break;
                                case EDrilldownSrc.ChartY:
                                case EDrilldownSrc.ChartX:
                                case EDrilldownSrc.ChartValue:
                                case EDrilldownSrc.DataTableField:
                                case EDrilldownSrc.DataTableFilter:
                                case EDrilldownSrc.DataTableLevelFilter:
                                    row[ index ] = ProcessValueReplaceByNewChartYIID( row[ index ].ToString(), mapID );
                                    break;
                                case EDrilldownSrc.ChartPivot:
                                    row[ index ] = ProcessValueReplaceByNewChartPivotIID( row[ index ].ToString(), mapID );
                                    break;
                            }
                        }
                        break;
                    case "chartextensionfilter":
                        UpdateNewIID( null, table, "IID" );
                        UpdateNewIID( "chartextensioncolumn", table, "ChartExtensionIID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        index = table.Columns.IndexOf( "Expresion" );
                        if( index < 0 ) { break; }
                        foreach( DataRow row in table.Rows )
                        {
                            // Each row's Expresion text receives the pivot replacement and then
                            // the Y replacement, immediately rather than through the queued
                            // handlers.
                            row[ index ] = ProcessValueReplaceByNewChartPivotIID( row[ index ].ToString(), mapID );
                            row[ index ] = ProcessValueReplaceByNewChartYIID( row[ index ].ToString(), mapID );
                        }
                        break;
                    case "charttotalrowcolumnobject":
                        UpdateNewIID( "charttotalrowcolumnobject", table, "IID" );
                        UpdateIID( BusinessObjectType.Chart, table, "ChartIID", false );
                        UpdateNewIID( "charttotalrowcolumn", table, "ColumnIID" );
                        break;
                    case "plugin":
                        // A plugin IID for which the system check in GetObjectIID returns true
                        // keeps its old value, and so do the PluginIID and PluginID references to
                        // it in other tables.
                        UpdateIID( BusinessObjectType.Plugin, table, "IID", true );
                        UpdateIID( BusinessObjectType.PluginDataTable, table, "DataTableIID", false );
                        break;
                    case "chartextensioncolumnparamvalue":
                        // The IID uses the name chartextensioncolumn, and ParamExpression then
                        // receives the pivot and Y replacements on every row.
                        UpdateNewIID( "chartextensioncolumn", table, "IID" );
                        index = table.Columns.IndexOf( "ParamExpression" );
                        if( index < 0 ) { break; }
                        foreach( DataRow row in table.Rows )
                        {
                            row[ index ] = ProcessValueReplaceByNewChartPivotIID( row[ index ].ToString(), mapID );
                            row[ index ] = ProcessValueReplaceByNewChartYIID( row[ index ].ToString(), mapID );
                        }
                        break;
                }
                // The queued handlers run on each row in the order they were queued, and every
                // handler for a row finishes before the next row starts. Setting the action to
                // null afterwards gives the next table an empty queue.
                if( myActon != null )
                {
                    foreach( DataRow row in table.Rows )
                    {
                        myActon( row );
                    }
                    myActon = null;
                }

            }
            // MessageType is renamed Message only for the GetExportObjectData call and renamed
            // back afterwards. If that call throws, the table keeps the name Message.
            index = ds.Tables.IndexOf( "MessageType" );
            if( index >= 0 )
            {
                ds.Tables[ index ].TableName = "Message";
            }
            // ds itself keeps the remapped ids, but the method returns this result, not ds.
            DataSet exportDt = GetExportObjectData( ds, tran, true );
            if( index >= 0 )
            {
                ds.Tables[ index ].TableName = "MessageType";
            }
            // New pairs exist only if GetObjectIID added rows to the caller's dtObjectID. They are
            // written with SaveDataTable inside the same transaction as the rest of the import.
            if( modified )
            {
                SaveDataTable( tran, dtObjectID );
            }
            // The early exit returns null; here the caller receives whatever GetExportObjectData
            // produced.
            return exportDt;
        }
    }
}
