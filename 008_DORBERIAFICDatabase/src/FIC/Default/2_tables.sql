-- Tables of the FIC system database (what the FIC code reads and writes). Re-run safe.

if object_id(N'SystemParams') is null
create table [SystemParams] (
    [IID] nvarchar(50) not null,
    [PARAMCODE] nvarchar(200) null,
    [PARAMNAME] nvarchar(max) null,
    [PARAMTYPE] int null,
    [PARAMVALUE] nvarchar(max) null,
    [ParamMemo] nvarchar(max) null
)
GO

if object_id(N'Users') is null
create table [Users] (
    [IID] nvarchar(50) not null,
    [UserID] nvarchar(200) null,
    [UserName] nvarchar(max) null,
    [UserType] int null,
    [UserMode] int null,
    [UserCatalog] int null,
    [Active] int null
)
GO

if object_id(N'UserDefaultInfo') is null
create table [UserDefaultInfo] (
    [IID] nvarchar(50) not null,
    [UserID] nvarchar(50) null,
    [ObjectIID] nvarchar(50) null,
    [ObjectValue] nvarchar(max) null,
    [UserDefaultType] int null
)
GO

if object_id(N'UserEmail') is null
create table [UserEmail] (
    [IID] nvarchar(50) not null,
    [Email] nvarchar(max) null,
    [USERID] nvarchar(50) null
)
GO

if object_id(N'UserTextMessage') is null
create table [UserTextMessage] (
    [IID] nvarchar(50) not null,
    [TextMessage] nvarchar(max) null,
    [UserIID] nvarchar(50) null,
    [USERID] nvarchar(50) null
)
GO

if object_id(N'UserObjectXML') is null
create table [UserObjectXML] (
    [IID] nvarchar(50) not null,
    [UserIID] nvarchar(50) null,
    [ObjectType] int null,
    [ObjectIID] nvarchar(50) null,
    [ObjectXMLData] nvarchar(max) null
)
GO

if object_id(N'UserFleetLogin') is null
create table [UserFleetLogin] (
    [CreateTime] datetime null,
    [Response] nvarchar(max) null,
    [UserIID] nvarchar(50) null
)
GO

if object_id(N'OperationRight') is null
create table [OperationRight] (
    [IID] nvarchar(50) not null,
    [FunctionID] nvarchar(50) null,
    [ObjectID] nvarchar(50) null,
    [ObjectType] int null,
    [RightValue] int null
)
GO

if object_id(N'Operations') is null
create table [Operations] (
    [IID] nvarchar(50) not null,
    [FunctionName] nvarchar(max) null,
    [OrderIndex] int null,
    [Description] nvarchar(max) null
)
GO

if object_id(N'DataRight') is null
create table [DataRight] (
    [IID] nvarchar(50) not null,
    [DataTableID] nvarchar(50) null,
    [DataTableType] int null,
    [ObjectID] nvarchar(50) null,
    [ObjectType] int null,
    [RightValue] int null
)
GO

if object_id(N'Category') is null
create table [Category] (
    [IID] nvarchar(50) not null,
    [CategoryName] nvarchar(max) null,
    [Description] nvarchar(max) null
)
GO

if object_id(N'Levels') is null
create table [Levels] (
    [ID] int not null,
    [GradeName] nvarchar(max) null
)
GO

if object_id(N'WorkSpace') is null
create table [WorkSpace] (
    [IID] nvarchar(50) not null,
    [Creater] nvarchar(max) null,
    [WSPName] nvarchar(max) null,
    [SelectBoardIID] nvarchar(50) null,
    [CreateTime] datetime null,
    [ModifyUser] nvarchar(max) null,
    [ModifyTime] datetime null,
    [WSPDescription] nvarchar(max) null,
    [CategoryIID] nvarchar(50) null,
    [SecretType] int null,
    [PublishType] int null,
    [IsShare] int null,
    [IsMyCreate] bit null,
    [CategoryID] nvarchar(50) null,
    [IsPublic] int null
)
GO

if object_id(N'WorkSpaceLanguage') is null
create table [WorkSpaceLanguage] (
    [IID] nvarchar(50) not null,
    [LanguageCode] nvarchar(50) null,
    [WorkSpaceName] nvarchar(max) null,
    [WorkSpaceDescription] nvarchar(max) null,
    [WorkSpaceIID] nvarchar(50) null
)
GO

if object_id(N'WorkspacePivot') is null
create table [WorkspacePivot] (
    [IID] nvarchar(50) not null,
    [WorkspaceIID] nvarchar(50) null,
    [OrderIndex] int null,
    [Caption] nvarchar(max) null,
    [DefaultValue] nvarchar(max) null,
    [Flags] int null,
    [ValueMode] int null,
    [DataSoruceIID] nvarchar(50) null,
    [InputType] int null,
    [IsMutiSelect] bit null,
    [IsAll] bit null,
    [ShowIDValue] int null,
    [UseGlobalFilter] int null
)
GO

if object_id(N'WorkspacePivotLanguage') is null
create table [WorkspacePivotLanguage] (
    [IID] nvarchar(50) not null,
    [WorkspacePivotIID] nvarchar(50) null,
    [LanguageCode] nvarchar(50) null,
    [WorkspacePivotCaption] nvarchar(max) null
)
GO

if object_id(N'WorkspacePivotRelation') is null
create table [WorkspacePivotRelation] (
    [IID] nvarchar(50) not null,
    [WorkspacePivotIID] nvarchar(50) null,
    [BoardIID] nvarchar(50) null,
    [ChartIID] nvarchar(50) null,
    [FieldName] nvarchar(max) null,
    [UserIID] nvarchar(50) null,
    [BoardPivotIID] nvarchar(50) null,
    [ChartPivotIID] nvarchar(50) null,
    [Personal] bit null
)
GO

if object_id(N'WSPBoard') is null
create table [WSPBoard] (
    [IID] nvarchar(50) not null,
    [BoardIID] nvarchar(50) null,
    [BoardIndex] int null,
    [Selected] bit null,
    [WSPIID] nvarchar(50) null,
    [Personal] bit null,
    [UserIID] nvarchar(50) null,
    [BoardID] nvarchar(50) null,
    [WSPID] nvarchar(50) null
)
GO

if object_id(N'MYFAVWORKSPACES') is null
create table [MYFAVWORKSPACES] (
    [USERIID] nvarchar(50) null,
    [WORKSPACEIID] nvarchar(50) null
)
GO

if object_id(N'MYFAVBOARDS') is null
create table [MYFAVBOARDS] (
    [BOARDIID] nvarchar(50) null,
    [UserIID] nvarchar(50) null
)
GO

if object_id(N'MYFAVCHARTS') is null
create table [MYFAVCHARTS] (
    [CHARTID] nvarchar(50) null,
    [UserID] nvarchar(50) null
)
GO

if object_id(N'Board') is null
create table [Board] (
    [IID] nvarchar(50) not null,
    [BoardDescription] nvarchar(max) null,
    [BoardName] nvarchar(max) null,
    [CategoryID] nvarchar(50) null,
    [CategoryIID] nvarchar(50) null,
    [CreateTime] datetime null,
    [Creater] nvarchar(max) null,
    [IsPublic] int null,
    [IsShare] int null,
    [ModifyTime] datetime null,
    [ModifyUser] nvarchar(max) null,
    [PublishType] int null,
    [SecretType] int null
)
GO

if object_id(N'BoardLanguage') is null
create table [BoardLanguage] (
    [IID] nvarchar(50) not null,
    [BoardIID] nvarchar(50) null,
    [BoardName] nvarchar(max) null,
    [BoardDescription] nvarchar(max) null,
    [LanguageCode] nvarchar(50) null
)
GO

if object_id(N'BoardPivot') is null
create table [BoardPivot] (
    [IID] nvarchar(50) not null,
    [BoardIID] nvarchar(50) null,
    [Caption] nvarchar(max) null,
    [DefaultValue] nvarchar(max) null,
    [OrderIndex] int null,
    [ValueMode] int null
)
GO

if object_id(N'BoardPivotLanguage') is null
create table [BoardPivotLanguage] (
    [BoardIID] nvarchar(50) null,
    [BoardPivotIID] nvarchar(50) null,
    [Caption] nvarchar(max) null,
    [LanguageCode] nvarchar(50) null
)
GO

if object_id(N'BoardChartPivot') is null
create table [BoardChartPivot] (
    [BoardPivotIID] nvarchar(50) null,
    [CHARTPIVOTIID] nvarchar(50) null,
    [UserIID] nvarchar(50) null
)
GO

if object_id(N'ChartContainer') is null
create table [ChartContainer] (
    [IID] nvarchar(50) not null,
    [Personal] bit null,
    [ChartIID] nvarchar(50) null,
    [ContainerWidth] int null,
    [ContainerHeight] int null,
    [BoardIID] nvarchar(50) null,
    [Caption] nvarchar(max) null,
    [ContainerTop] int null,
    [ContainerLeft] int null,
    [ContainerZIndex] int null,
    [BoardID] nvarchar(50) null,
    [UserIID] nvarchar(50) null
)
GO

if object_id(N'ChartClass') is null
create table [ChartClass] (
    [IID] nvarchar(50) not null,
    [AssemblyName] nvarchar(max) null,
    [FullClassName] nvarchar(max) null,
    [ClientUIAssemblyName] nvarchar(max) null,
    [ClientUIClassName] nvarchar(max) null,
    [ClientDMAssemblyName] nvarchar(max) null,
    [ClientDMClassName] nvarchar(max) null,
    [ChartClassName] nvarchar(max) null
)
GO

if object_id(N'Chart') is null
create table [Chart] (
    [IID] nvarchar(50) not null,
    [Level] int null,
    [Creater] nvarchar(max) null,
    [ChartName] nvarchar(max) null,
    [CategoryID] nvarchar(50) null,
    [ChartClassIID] nvarchar(50) null,
    [ClientUIAssemblyName] nvarchar(max) null,
    [ClientUIClassName] nvarchar(max) null,
    [ClientDMAssemblyName] nvarchar(max) null,
    [ClientDMClassName] nvarchar(max) null,
    [ChartClassName] nvarchar(max) null,
    [DataTableIID] nvarchar(50) null,
    [ChartDescription] nvarchar(max) null,
    [ChartInternalNotes] nvarchar(max) null,
    [ChartNotes] nvarchar(max) null,
    [CreateTime] datetime null,
    [ModifyTime] datetime null,
    [ModifyUser] nvarchar(max) null,
    [IsPublic] int null,
    [IsShare] int null,
    [SecretType] int null
)
GO

if object_id(N'ChartLanguage') is null
create table [ChartLanguage] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [LanguageCode] nvarchar(50) null,
    [ChartName] nvarchar(max) null,
    [ChartDescription] nvarchar(max) null,
    [ChartInternalNote] nvarchar(max) null,
    [ChartNote] nvarchar(max) null,
    [ChartYLable] nvarchar(max) null,
    [ChartSecondYLable] nvarchar(max) null
)
GO

if object_id(N'ChartAggregateLanguage') is null
create table [ChartAggregateLanguage] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [LanguageCode] nvarchar(50) null
)
GO

if object_id(N'ChartXYLanguage') is null
create table [ChartXYLanguage] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [LanguageCode] nvarchar(50) null
)
GO

if object_id(N'ChartPivot') is null
create table [ChartPivot] (
    [IID] nvarchar(50) not null,
    [TargetCaption] nvarchar(max) null,
    [ParamDTIID] nvarchar(50) null,
    [MultiSelect] bit null,
    [ShowIDValue] int null,
    [PivotRelation] nvarchar(max) null,
    [MaxPivotValue] nvarchar(max) null,
    [MinPivotValue] nvarchar(max) null,
    [ChartIID] nvarchar(50) null,
    [Description] nvarchar(max) null,
    [IsInstantSearch] int null,
    [FieldName] nvarchar(max) null,
    [NotShowALL] int null,
    [Format] nvarchar(max) null,
    [UseDataSource] int null,
    [DefaultValue] nvarchar(max) null,
    [ValueMode] int null,
    [OptionMode] int null,
    [DataType] int null,
    [Caption] nvarchar(max) null,
    [IsFieldPivot] int null,
    [TargetFieldName] nvarchar(max) null,
    [IsTree] bit null,
    [OrderIndex] int null,
    [Flags] int null,
    [UseTimeZone] nvarchar(max) null,
    [DisplayFieldName] nvarchar(max) null,
    [Position] int null,
    [CaptionVisible] int null,
    [PivotVisible] int null
)
GO

if object_id(N'ChartPivotLanguage') is null
create table [ChartPivotLanguage] (
    [ChartIID] nvarchar(50) null,
    [ChartPivotCaption] nvarchar(max) null,
    [ChartPivotDescription] nvarchar(max) null,
    [ChartPivotIID] nvarchar(50) null,
    [LanguageCode] nvarchar(50) null
)
GO

if object_id(N'ChartPivotData') is null
create table [ChartPivotData] (
    [IID] nvarchar(50) not null,
    [PivotIID] nvarchar(50) null,
    [ChartIID] nvarchar(50) null
)
GO

if object_id(N'ChartXYZ') is null
create table [ChartXYZ] (
    [IID] nvarchar(50) not null,
    [Caption] nvarchar(max) null,
    [CaptionbyLanguage] nvarchar(max) null,
    [ChartIID] nvarchar(50) null,
    [Description] nvarchar(max) null,
    [FieldName] nvarchar(max) null,
    [Format] nvarchar(max) null,
    [HyperlinkDisplayText] nvarchar(max) null,
    [UseDataSource] int null,
    [UseTimeZone] nvarchar(max) null,
    [Visible] bit null,
    [DisplayName] bit null,
    [DisplayID] bit null,
    [KeyCaption] nvarchar(max) null,
    [FieldType] int null,
    [OptionMode] int null,
    [ShowFlags] int null,
    [CaptionForLanguage] nvarchar(max) null,
    [Alignment] nvarchar(max) null,
    [ColumnWidth] int null,
    [CanFilter] int null,
    [CalcYType] int null,
    [YType] int null,
    [CellExpression] nvarchar(max) null,
    [Unit] int null,
    [OrderIndex] int null,
    [AxisFormat] nvarchar(max) null,
    [ColumnOrLine] int null,
    [YAxisType] int null,
    [XYZFlag] int null,
    [MultipleColors] bit null,
    [MeasureCategory] int null,
    [OriginalUnit] int null,
    [DestinationUnit] int null,
    [ClockFormat] int null,
    [ColumnBackColor] nvarchar(max) null,
    [IsURL] int null,
    [IsTree] bit null,
    [ShowID] bit null,
    [Flags] int null
)
GO

if object_id(N'ChartFilter') is null
create table [ChartFilter] (
    [IID] nvarchar(50) not null,
    [FilterType] int null,
    [FilterValue] nvarchar(max) null,
    [ChartIID] nvarchar(50) null,
    [ColumnName] nvarchar(max) null,
    [OperationString] nvarchar(max) null,
    [OrderIndex] int null,
    [LeftChar] nvarchar(max) null,
    [RightChar] nvarchar(max) null,
    [JoinChar] nvarchar(max) null,
    [ColumnType] int null,
    [DataSourceIID] nvarchar(50) null,
    [UserIID] nvarchar(50) null
)
GO

if object_id(N'ChartParamValue') is null
create table [ChartParamValue] (
    [IID] nvarchar(50) not null,
    [ParaValue] nvarchar(max) null,
    [DataType] int null,
    [HasDataSource] bit null,
    [ChartIID] nvarchar(50) null,
    [DataTableIID] nvarchar(50) null
)
GO

if object_id(N'ChartPropertyValue') is null
create table [ChartPropertyValue] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [PropertyName] nvarchar(max) null,
    [StringValue] nvarchar(max) null
)
GO

if object_id(N'ChartSort') is null
create table [ChartSort] (
    [IID] nvarchar(50) not null,
    [SortDirection] nvarchar(max) null,
    [SortField] nvarchar(max) null,
    [SortType] int null,
    [ChartIID] nvarchar(50) null,
    [OrderIndex] int null,
    [ObjectIID] nvarchar(50) null
)
GO

if object_id(N'ChartDynamicYProportion') is null
create table [ChartDynamicYProportion] (
    [IID] nvarchar(50) not null,
    [TargetYCaption] nvarchar(max) null,
    [ChartIID] nvarchar(50) null,
    [Visible] bit null,
    [SourceYCaption] nvarchar(max) null,
    [OrderIndex] int null
)
GO

if object_id(N'ChartDynamicYColor') is null
create table [ChartDynamicYColor] (
    [IID] nvarchar(50) not null,
    [ForeColor] nvarchar(max) null,
    [MinValue] decimal(18, 6) null,
    [ProportionIID] nvarchar(50) null,
    [OrderIndex] int null,
    [MaxValue] decimal(18, 6) null,
    [BackColor] nvarchar(max) null
)
GO

if object_id(N'ChartDynamicYData') is null
create table [ChartDynamicYData] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [ColIndex] int null,
    [RowIndex] int null,
    [XValue] nvarchar(max) null,
    [YField] nvarchar(max) null,
    [YValue] nvarchar(max) null
)
GO

if object_id(N'ChartDynamicYDataComposition') is null
create table [ChartDynamicYDataComposition] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [XStructure] nvarchar(max) null
)
GO

if object_id(N'ChartGaugeDynamicY') is null
create table [ChartGaugeDynamicY] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [GuageValueType] int null
)
GO

if object_id(N'ChartGaugeDynamicData') is null
create table [ChartGaugeDynamicData] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [RowIndex] int null,
    [XValue] nvarchar(max) null,
    [YField] nvarchar(max) null,
    [YIID] nvarchar(50) null,
    [YValue] nvarchar(max) null
)
GO

if object_id(N'ChartTotalRow') is null
create table [ChartTotalRow] (
    [IID] nvarchar(50) not null,
    [Visible] bit null,
    [ChartIID] nvarchar(50) null,
    [Description] nvarchar(max) null
)
GO

if object_id(N'ChartTotalRowColumn') is null
create table [ChartTotalRowColumn] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [GridCaption] nvarchar(max) null,
    [OrderIndex] int null,
    [RowIID] nvarchar(50) null,
    [TotalType] int null
)
GO

if object_id(N'ChartTotalRowColumnObject') is null
create table [ChartTotalRowColumnObject] (
    [IID] nvarchar(50) not null,
    [Expression] nvarchar(max) null,
    [FixValue] nvarchar(max) null,
    [ChartIID] nvarchar(50) null,
    [ColumnIID] nvarchar(50) null,
    [OrderIndex] int null
)
GO

if object_id(N'ChartExtensionColumn') is null
create table [ChartExtensionColumn] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [DestChartIID] nvarchar(50) null,
    [ColumnURL] nvarchar(max) null,
    [OrderIndex] int null,
    [SendAuthentication] int null,
    [ColumnHeader] nvarchar(max) null,
    [ColumnTitle] nvarchar(max) null,
    [Type] int null
)
GO

if object_id(N'ChartExtensionColumnLanguage') is null
create table [ChartExtensionColumnLanguage] (
    [IID] nvarchar(50) not null,
    [LanguageCode] nvarchar(50) null,
    [ColumnHeader] nvarchar(max) null,
    [ColumnTitle] nvarchar(max) null
)
GO

if object_id(N'ChartExtensionColumnParamValue') is null
create table [ChartExtensionColumnParamValue] (
    [IID] nvarchar(50) not null,
    [OrderIndex] int null,
    [ParamExpression] nvarchar(max) null,
    [ParamName] nvarchar(max) null
)
GO

if object_id(N'ChartExtensionDetail') is null
create table [ChartExtensionDetail] (
    [IID] nvarchar(50) not null,
    [Des] int null,
    [DrilldownValueMode] int null,
    [DrilldownValue] nvarchar(max) null,
    [OrderIndex] int null,
    [PivotCaption] nvarchar(max) null,
    [PivotIID] nvarchar(50) null,
    [ChartExtensionIID] nvarchar(50) null,
    [ChartIID] nvarchar(50) null
)
GO

if object_id(N'ChartExtensionFilter') is null
create table [ChartExtensionFilter] (
    [IID] nvarchar(50) not null,
    [ColumnName] nvarchar(max) null,
    [OperationString] nvarchar(max) null,
    [FilterValue] nvarchar(max) null,
    [OrderIndex] int null,
    [Expresion] nvarchar(max) null,
    [FilterType] int null,
    [ChartExtensionIID] nvarchar(50) null,
    [ChartIID] nvarchar(50) null
)
GO

if object_id(N'ChartExtensionY') is null
create table [ChartExtensionY] (
    [IID] nvarchar(50) not null,
    [IsFixedString] bit null,
    [DestYCaption] nvarchar(max) null,
    [Map] nvarchar(max) null,
    [ChartExtensionIID] nvarchar(50) null,
    [ChartIID] nvarchar(50) null
)
GO

if object_id(N'ChartPersonal') is null
create table [ChartPersonal] (
    [IID] nvarchar(50) not null,
    [CHARTIID] nvarchar(50) null,
    [Content] nvarchar(max) null,
    [USERIID] nvarchar(50) null
)
GO

if object_id(N'ChartUserSelfInfo') is null
create table [ChartUserSelfInfo] (
    [ChartIID] nvarchar(50) null,
    [SelfInfo] nvarchar(max) null,
    [UserIID] nvarchar(50) null
)
GO

if object_id(N'UserChartInfo') is null
create table [UserChartInfo] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [UserIID] nvarchar(50) null,
    [InfoType] int null
)
GO

if object_id(N'GridWidth') is null
create table [GridWidth] (
    [ObjectID] nvarchar(50) null,
    [ColumnKey] nvarchar(max) null,
    [Width] decimal(18, 6) null,
    [Sort] int null,
    [OrderIndex] int null,
    [ObjectType] int null,
    [UserIID] nvarchar(50) null
)
GO

if object_id(N'DrillDown') is null
create table [DrillDown] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [DestChartIID] nvarchar(50) null,
    [Type] int null
)
GO

if object_id(N'DrillDownDetail') is null
create table [DrillDownDetail] (
    [IID] nvarchar(50) not null,
    [DrilldownValue] nvarchar(max) null,
    [Src] int null,
    [DrillDownIID] nvarchar(50) null,
    [Des] int null,
    [DrilldownValueMode] int null,
    [OrderIndex] int null,
    [PivotCaption] nvarchar(max) null,
    [PivotIID] nvarchar(50) null
)
GO

if object_id(N'DrillDownFilter') is null
create table [DrillDownFilter] (
    [IID] nvarchar(50) not null,
    [DrillDownIID] nvarchar(50) null,
    [ColumnName] nvarchar(max) null,
    [OperationString] nvarchar(max) null,
    [FilterValue] nvarchar(max) null,
    [OrderIndex] int null,
    [Expresion] nvarchar(max) null,
    [FilterType] int null
)
GO

if object_id(N'DrillDownY') is null
create table [DrillDownY] (
    [IID] nvarchar(50) not null,
    [DrillDownIID] nvarchar(50) null,
    [IsFixedString] bit null,
    [DestYCaption] nvarchar(max) null,
    [Map] nvarchar(max) null
)
GO

if object_id(N'DrilldownForUrl') is null
create table [DrilldownForUrl] (
    [IID] nvarchar(50) not null,
    [UrlGeneratorID] nvarchar(50) null,
    [BaseAddress] nvarchar(max) null,
    [DrilldownIID] nvarchar(50) null,
    [OrderIndex] int null,
    [Type] int null
)
GO

if object_id(N'DrilldownUrlParamValues') is null
create table [DrilldownUrlParamValues] (
    [IID] nvarchar(50) not null,
    [OrderIndex] int null,
    [ParamExpression] nvarchar(max) null,
    [ParamName] nvarchar(max) null
)
GO

if object_id(N'UrlGenerator') is null
create table [UrlGenerator] (
    [Description] nvarchar(max) null,
    [FullClassName] nvarchar(max) null,
    [Name] nvarchar(max) null,
    [RunDLL] nvarchar(max) null,
    [UrlGeneratorID] nvarchar(50) null,
    [Version] nvarchar(max) null,
    [assemblyid] nvarchar(50) null,
    [orderindex] int null
)
GO

if object_id(N'UrlGeneratorFile') is null
create table [UrlGeneratorFile] (
    [IID] nvarchar(50) not null,
    [Content] varbinary(max) null
)
GO

if object_id(N'FreeChartColumn') is null
create table [FreeChartColumn] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [BackColor] nvarchar(max) null,
    [Border] nvarchar(max) null,
    [BorderColor] nvarchar(max) null,
    [FontColor] nvarchar(max) null,
    [Format] nvarchar(max) null,
    [ColumnWidth] int null,
    [HAlign] int null,
    [VAlign] int null,
    [Indent] int null,
    [Bold] int null,
    [Italic] int null,
    [UnderLine] int null,
    [FontSize] int null,
    [LinkPath] nvarchar(max) null,
    [OrderIndex] int null,
    [Visible] int null
)
GO

if object_id(N'FreeChartRow') is null
create table [FreeChartRow] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [RowHeight] int null,
    [OrderIndex] int null,
    [Format] nvarchar(max) null,
    [BackColor] nvarchar(max) null,
    [Border] nvarchar(max) null,
    [BorderColor] nvarchar(max) null,
    [FontColor] nvarchar(max) null,
    [RowHight] int null,
    [HAlign] int null,
    [VAlign] int null,
    [Indent] int null,
    [Bold] int null,
    [Italic] int null,
    [UnderLine] int null,
    [FontSize] int null,
    [Visible] int null
)
GO

if object_id(N'FreeChartCell') is null
create table [FreeChartCell] (
    [IID] nvarchar(50) not null,
    [CellType] int null,
    [CellValue] nvarchar(max) null,
    [ColumnIndex] int null,
    [RowIndex] int null,
    [ChartIID] nvarchar(50) null,
    [CellCalcType] int null,
    [BackColor] nvarchar(max) null,
    [Border] nvarchar(max) null,
    [BorderColor] nvarchar(max) null,
    [FontColor] nvarchar(max) null,
    [Format] nvarchar(max) null,
    [ColSpan] int null,
    [RowSpan] int null,
    [HAlign] int null,
    [VAlign] int null,
    [Indent] int null,
    [Bold] int null,
    [Italic] int null,
    [UnderLine] int null,
    [FontSize] int null,
    [ValueType] nvarchar(max) null
)
GO

if object_id(N'FreeChartCellLanguage') is null
create table [FreeChartCellLanguage] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null
)
GO

if object_id(N'FreeChartCellDataFilter') is null
create table [FreeChartCellDataFilter] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null
)
GO

if object_id(N'FreeChartCellColorFilter') is null
create table [FreeChartCellColorFilter] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null
)
GO

if object_id(N'ScatterPlotStyle') is null
create table [ScatterPlotStyle] (
    [IID] nvarchar(50) not null,
    [Color] int null,
    [Shape] int null,
    [ChartIID] nvarchar(50) null,
    [OrderIndex] int null
)
GO

if object_id(N'ScatterPlotFilter') is null
create table [ScatterPlotFilter] (
    [IID] nvarchar(50) not null,
    [ScatterStyleIID] nvarchar(50) null
)
GO

if object_id(N'ScatterTargetStructure') is null
create table [ScatterTargetStructure] (
    [Name] nvarchar(max) null,
    [Color] int null,
    [LineStyle] int null,
    [Visible] bit null,
    [Weight] int null,
    [ChartIID] nvarchar(50) null,
    [OrderIndex] int null
)
GO

if object_id(N'FavoriteItem') is null
create table [FavoriteItem] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [OrderIndex] int null
)
GO

if object_id(N'FavoriteContent') is null
create table [FavoriteContent] (
    [IID] nvarchar(50) not null,
    [FavoritesTypeIID] nvarchar(50) null,
    [FavoriteClass] nvarchar(max) null
)
GO

if object_id(N'ColorScheme') is null
create table [ColorScheme] (
    [IID] nvarchar(50) not null,
    [ColorName] nvarchar(max) null,
    [ColorValue] nvarchar(max) null,
    [OrderIndex] int null,
    [Scheme] nvarchar(max) null,
    [SchemeIID] nvarchar(50) null
)
GO

if object_id(N'DataConnection') is null
create table [DataConnection] (
    [IID] nvarchar(50) not null,
    [EmbedExtendedIID] nvarchar(50) null,
    [Description] nvarchar(max) null,
    [Creater] nvarchar(max) null,
    [ModifyTime] datetime null,
    [ModifyUser] nvarchar(max) null,
    [ConnectionType] int null,
    [ConnectionString] nvarchar(max) null,
    [ConnectionName] nvarchar(max) null,
    [InternalLevel] int null,
    [MSSQLReadOnly] int null,
    [SecretType] int null,
    [CreateTime] datetime null,
    [CreateTimeDisplay] nvarchar(max) null,
    [IsSpecialDC] bit null,
    [PackageID] nvarchar(50) null,
    [PulishType] int null
)
GO

if object_id(N'VirtualDC') is null
create table [VirtualDC] (
    [IID] nvarchar(50) not null,
    [VirtualDCName] nvarchar(max) null,
    [Description] nvarchar(max) null,
    [VirtualDCIID] nvarchar(50) null,
    [ActualDCIID] nvarchar(50) null,
    [DataConntionIID] nvarchar(50) null
)
GO

if object_id(N'ExtendedDC') is null
create table [ExtendedDC] (
    [IID] nvarchar(50) not null,
    [DataConnectionIID] nvarchar(50) null,
    [IsCAAuthentication] bit null,
    [LoginType] int null,
    [DataConntionIID] nvarchar(50) null
)
GO

if object_id(N'ExtendedDCLogin') is null
create table [ExtendedDCLogin] (
    [IID] nvarchar(50) not null,
    [KVValue] nvarchar(max) null,
    [EDCIID] nvarchar(50) null,
    [URL] nvarchar(max) null
)
GO

if object_id(N'EmbedExtendedDataConnection') is null
create table [EmbedExtendedDataConnection] (
    [IID] nvarchar(50) not null,
    [RunDLL] nvarchar(max) null,
    [RunDLLClassFullName] nvarchar(max) null
)
GO

if object_id(N'EmbedExtendedDataTable') is null
create table [EmbedExtendedDataTable] (
    [IID] nvarchar(50) not null,
    [RunDLL] nvarchar(max) null,
    [RunDLLClassFullName] nvarchar(max) null,
    [DcTypeIID] nvarchar(50) null
)
GO

if object_id(N'ModulesInfoFiles') is null
create table [ModulesInfoFiles] (
    [FILENAME] nvarchar(max) null,
    [Key] nvarchar(50) null,
    [VERSION] nvarchar(max) null,
    [FILECONTENT] varbinary(max) null
)
GO

if object_id(N'DataTable') is null
create table [DataTable] (
    [IID] nvarchar(50) not null,
    [AsOfSource] nvarchar(max) null,
    [CacheDataTableName] nvarchar(max) null,
    [ConnectionID] nvarchar(50) null,
    [ConnectionIID] nvarchar(50) null,
    [CreateTime] datetime null,
    [Creater] nvarchar(max) null,
    [DTTypeIID] nvarchar(50) null,
    [DataTableIndexes] nvarchar(max) null,
    [DataTableName] nvarchar(max) null,
    [DataTableSQL] nvarchar(max) null,
    [Description] nvarchar(max) null,
    [ExcelFileName] nvarchar(max) null,
    [ExcelSheetName] nvarchar(max) null,
    [IsActive] int null,
    [IsAdvancedSql] int null,
    [ModifyTime] datetime null,
    [QueryTimeout] int null,
    [RefreshTimeSpan] int null,
    [TableNotes] nvarchar(max) null,
    [TableTypeID] nvarchar(50) null,
    [TwoPhasesExecute] bit null,
    [Type] int null,
    [UseLocalCache] int null,
    [DTInfo] nvarchar(max) null
)
GO

if object_id(N'DataTableClass') is null
create table [DataTableClass] (
    [IID] nvarchar(50) not null,
    [DTClassName] nvarchar(max) null,
    [Description] nvarchar(max) null
)
GO

if object_id(N'DataTableClassRelation') is null
create table [DataTableClassRelation] (
    [IID] nvarchar(50) not null,
    [DTClassIID] nvarchar(50) null,
    [DataTableIID] nvarchar(50) null
)
GO

if object_id(N'TableField') is null
create table [TableField] (
    [IID] nvarchar(50) not null,
    [FieldName] nvarchar(max) null,
    [PluginIID] nvarchar(50) null,
    [FieldDataType] int null,
    [DataTableID] nvarchar(50) null,
    [OrderIndex] int null
)
GO

if object_id(N'MultiLevelField') is null
create table [MultiLevelField] (
    [IID] nvarchar(50) not null,
    [TableFieldIID] nvarchar(50) null
)
GO

if object_id(N'TableParams') is null
create table [TableParams] (
    [IID] nvarchar(50) not null,
    [ParaDefValue] nvarchar(max) null,
    [Name] nvarchar(max) null,
    [DataType] int null,
    [ParentDTIID] nvarchar(50) null,
    [ParentParamIID] nvarchar(50) null,
    [ParamRelation] nvarchar(max) null,
    [DataSourceID] nvarchar(50) null,
    [DTIID] nvarchar(50) null,
    [Caption] nvarchar(max) null,
    [OrderIndex] int null
)
GO

if object_id(N'TableFilter') is null
create table [TableFilter] (
    [IID] nvarchar(50) not null,
    [DataTableID] nvarchar(50) null,
    [FieldName] nvarchar(max) null,
    [FilterDataType] int null,
    [FilterName] nvarchar(max) null,
    [FilterType] int null,
    [GlobalFilterID] nvarchar(50) null,
    [IsGlobal] int null,
    [PluginID] nvarchar(50) null
)
GO

if object_id(N'TableFilterAuthorize') is null
create table [TableFilterAuthorize] (
    [DataTableIID] nvarchar(50) null,
    [FilterCondition] nvarchar(max) null,
    [FilterIID] nvarchar(50) null,
    [FilterValue] nvarchar(max) null,
    [ObjectIID] nvarchar(50) null,
    [ObjectType] int null
)
GO

if object_id(N'TableRelation') is null
create table [TableRelation] (
    [IID] nvarchar(50) not null,
    [MasterTableIID] nvarchar(50) null,
    [RelationTableIID] nvarchar(50) null
)
GO

if object_id(N'TransformationTable') is null
create table [TransformationTable] (
    [SelectedDataTableIID] nvarchar(50) null,
    [OrderIndexColumnName] nvarchar(max) null,
    [PrimaryColumnName] nvarchar(max) null,
    [ContactIID] nvarchar(50) null
)
GO

if object_id(N'TransformationColumn') is null
create table [TransformationColumn] (
    [IID] nvarchar(50) not null,
    [DTIID] nvarchar(50) null
)
GO

if object_id(N'TransformationRowValue') is null
create table [TransformationRowValue] (
    [IID] nvarchar(50) not null,
    [DTIID] nvarchar(50) null
)
GO

if object_id(N'GlobalFilter') is null
create table [GlobalFilter] (
    [IID] nvarchar(50) not null,
    [Creater] nvarchar(max) null,
    [FilterName] nvarchar(max) null,
    [Description] nvarchar(max) null,
    [FilterType] int null,
    [FilterDataType] int null,
    [PluginID] nvarchar(50) null
)
GO

if object_id(N'GlobalFilterAuthorize') is null
create table [GlobalFilterAuthorize] (
    [FilterCondition] nvarchar(max) null,
    [FilterIID] nvarchar(50) null,
    [FilterValue] nvarchar(max) null,
    [ObjectIID] nvarchar(50) null,
    [ObjectType] int null
)
GO

if object_id(N'GlobalVariable') is null
create table [GlobalVariable] (
    [DCIID] nvarchar(50) null,
    [DefaultValue] nvarchar(max) null,
    [SqlStatement] nvarchar(max) null,
    [name] nvarchar(max) null
)
GO

if object_id(N'DTPERFLOG') is null
create table [DTPERFLOG] (
    [IID] nvarchar(50) not null,
    [COLS] nvarchar(max) null,
    [DTIID] nvarchar(50) null,
    [DTNAME] nvarchar(max) null,
    [ENDTIME] datetime null,
    [FILTERUNMODE] nvarchar(max) null,
    [LOGCONTENT] nvarchar(max) null,
    [LOGTIME] datetime null,
    [MAXRECORDSTOLOAD] nvarchar(max) null,
    [OTHERFILTER] nvarchar(max) null,
    [ROWS] nvarchar(max) null,
    [SQLSCRIPT] nvarchar(max) null,
    [chartfilter] nvarchar(max) null,
    [querytimes] datetime null
)
GO

if object_id(N'DataTableCacheSchedule') is null
create table [DataTableCacheSchedule] (
    [IID] nvarchar(50) not null,
    [AfterDataTableSql] nvarchar(max) null,
    [BeforeDataTableSql] nvarchar(max) null,
    [CacheDataTableName] nvarchar(max) null,
    [ConnectionIID] nvarchar(50) null,
    [DataTableSql] nvarchar(max) null,
    [Enabled] bit null,
    [RefreshTimeSpan] int null,
    [ScheduleName] nvarchar(max) null,
    [TwoPhaseExecute] bit null,
    [PackageIID] nvarchar(50) null
)
GO

if object_id(N'DataTableCacheLog') is null
create table [DataTableCacheLog] (
    [IID] nvarchar(50) not null,
    [CacheIID] nvarchar(50) null,
    [CacheName] nvarchar(max) null,
    [ErrorMsg] nvarchar(max) null,
    [IsAutoExecute] int null,
    [LogTime] datetime null,
    [Succeed] int null
)
GO

if object_id(N'CacheSchedule') is null
create table [CacheSchedule] (
    [IID] nvarchar(50) not null,
    [DFrq_EndTime] datetime null,
    [DFrq_OccursNum] int null,
    [DFrq_OccursNumUnit] int null,
    [DFrq_OccursTime] datetime null,
    [DFrq_StartTime] datetime null,
    [DailyOccursType] int null,
    [Enabled] bit null,
    [MonthlyOccursDayNum] int null,
    [MonthlyOccursType] int null,
    [Name] nvarchar(max) null,
    [Notes] nvarchar(max) null,
    [OccursType] int null,
    [Offset] int null,
    [WFrq_0] bit null,
    [WFrq_1] bit null,
    [WFrq_2] bit null,
    [WFrq_3] bit null,
    [WFrq_4] bit null,
    [WFrq_5] bit null,
    [WFrq_6] bit null
)
GO

if object_id(N'CacheScheduleItem') is null
create table [CacheScheduleItem] (
    [CacheIID] nvarchar(50) null,
    [ScheduleIID] nvarchar(50) null
)
GO

if object_id(N'CacheScheduleLog') is null
create table [CacheScheduleLog] (
    [IID] nvarchar(50) not null,
    [ActualTime] datetime null,
    [JobTime] datetime null,
    [ScheduleIID] nvarchar(50) null,
    [ScheduleName] nvarchar(max) null
)
GO

if object_id(N'Plugin') is null
create table [Plugin] (
    [IID] nvarchar(50) not null,
    [PluginName] nvarchar(max) null,
    [IsPackaged] bit null,
    [Ref] bit null,
    [IsFlat] int null,
    [DSIDDataType] int null,
    [IsInnerDataSource] int null,
    [DataTableIID] nvarchar(50) null,
    [PluginCode] nvarchar(max) null,
    [Description] nvarchar(max) null,
    [Creater] nvarchar(max) null,
    [PKField] nvarchar(max) null,
    [Flags] int null,
    [PublishType] int null,
    [SecretType] int null
)
GO

if object_id(N'PlugInCaption') is null
create table [PlugInCaption] (
    [IID] nvarchar(50) not null,
    [PluginIID] nvarchar(50) null,
    [FieldName] nvarchar(max) null,
    [FieldCaption] nvarchar(max) null,
    [FieldDataType] int null
)
GO

if object_id(N'PluginDataImport') is null
create table [PluginDataImport] (
    [IID] nvarchar(50) not null,
    [ValueField] nvarchar(max) null,
    [DisplayField] nvarchar(max) null,
    [ParentField] nvarchar(max) null,
    [PluginIID] nvarchar(50) null,
    [FirstNodeCondition] nvarchar(max) null,
    [SortStr] nvarchar(max) null
)
GO

if object_id(N'PluginDataTable') is null
create table [PluginDataTable] (
    [IID] nvarchar(50) not null,
    [DataTableSQL] nvarchar(max) null,
    [ConnectionIID] nvarchar(50) null
)
GO

if object_id(N'LookupData') is null
create table [LookupData] (
    [Description] nvarchar(max) null,
    [ID] int null,
    [LDSID] nvarchar(50) null,
    [PID] nvarchar(50) null,
    [SortOrder] int null
)
GO

if object_id(N'PackageInfo') is null
create table [PackageInfo] (
    [IID] nvarchar(50) not null,
    [PackageID] nvarchar(50) null,
    [CreateTime] datetime null,
    [ImportTime] datetime null,
    [PassWord] nvarchar(max) null,
    [Contructor] nvarchar(max) null,
    [SystemVersion] nvarchar(max) null,
    [PackageName] nvarchar(max) null,
    [PackageDirection] int null,
    [PackageType] int null,
    [LogoICO] nvarchar(max) null,
    [Version] nvarchar(max) null,
    [PublisherName] nvarchar(max) null
)
GO

if object_id(N'PackageList') is null
create table [PackageList] (
    [IID] nvarchar(50) not null,
    [PackageIID] nvarchar(50) null,
    [ObjectIID] nvarchar(50) null,
    [ObjectType] int null
)
GO

if object_id(N'PackageContent') is null
create table [PackageContent] (
    [IID] nvarchar(50) not null,
    [PackageBack] varbinary(max) null,
    [PackageIID] nvarchar(50) null,
    [Content] varbinary(max) null
)
GO

if object_id(N'PackageDCMapping') is null
create table [PackageDCMapping] (
    [IID] nvarchar(50) not null,
    [SrcDCIID] nvarchar(50) null,
    [DestDCIID] nvarchar(50) null,
    [MappedDateTime] datetime null,
    [PackageIID] nvarchar(50) null
)
GO

if object_id(N'constructorObject') is null
create table [constructorObject] (
    [NewObjectIID] nvarchar(50) null,
    [ObjectType] int null,
    [constructor] nvarchar(max) null,
    [oldobjectiid] nvarchar(50) null,
    [oldobjectname] nvarchar(max) null
)
GO

if object_id(N'LicenseInfo') is null
create table [LicenseInfo] (
    [IID] nvarchar(50) not null
)
GO

if object_id(N'LicensePackage') is null
create table [LicensePackage] (
    [LicenseIID] nvarchar(50) null,
    [PackageIID] nvarchar(50) null
)
GO

if object_id(N'Snapshots') is null
create table [Snapshots] (
    [AgeUnit] int null,
    [Creater] nvarchar(max) null,
    [DestDC] nvarchar(max) null,
    [DestTBName] nvarchar(max) null,
    [Enabled] bit null,
    [ExecuteCount] int null,
    [FailedReceiver] nvarchar(max) null,
    [ID] nvarchar(50) null,
    [JobID] nvarchar(50) null,
    [MailWhenFailed] bit null,
    [MailWhenSucced] bit null,
    [MaxAge] int null,
    [Name] nvarchar(max) null,
    [Notes] nvarchar(max) null,
    [RetryCount] int null,
    [SendToFRS] bit null,
    [SourceDT] nvarchar(max) null,
    [SuccedReceiver] nvarchar(max) null
)
GO

if object_id(N'SnapshotJobSchedules') is null
create table [SnapshotJobSchedules] (
    [DFrq_EndTime] datetime null,
    [DFrq_OccursNum] int null,
    [DFrq_OccursNumUnit] int null,
    [DFrq_OccursTime] datetime null,
    [DFrq_StartTime] datetime null,
    [DailyOccursType] int null,
    [Enabled] bit null,
    [ID] nvarchar(50) null,
    [LastJobTime] datetime null,
    [MonthlyOccursDayNum] int null,
    [MonthlyOccursType] int null,
    [Name] nvarchar(max) null,
    [Notes] nvarchar(max) null,
    [OccursType] int null,
    [Offset] int null,
    [WFrq_0] bit null,
    [WFrq_1] bit null,
    [WFrq_2] bit null,
    [WFrq_3] bit null,
    [WFrq_4] bit null,
    [WFrq_5] bit null,
    [WFrq_6] bit null
)
GO

if object_id(N'SnapshotJobLog') is null
create table [SnapshotJobLog] (
    [ActualTime] datetime null,
    [ErrorMsg] nvarchar(max) null,
    [ID] int identity(1,1) not null,
    [IsAutoExecute] int null,
    [JobID] nvarchar(50) null,
    [JobName] nvarchar(max) null,
    [JobTime] datetime null,
    [SnapshotID] nvarchar(50) null,
    [SnapshotName] nvarchar(max) null,
    [Succed] int null
)
GO

if object_id(N'SnapshotToFRS') is null
create table [SnapshotToFRS] (
    [Account] nvarchar(max) null,
    [AutoCalcMTD] bit null,
    [AutoCalcYTD] bit null,
    [Department] nvarchar(max) null,
    [LedgerID] nvarchar(max) null,
    [Location] nvarchar(max) null,
    [MTD] nvarchar(max) null,
    [SnapshotID] nvarchar(50) null,
    [SubAcct] nvarchar(max) null,
    [YTD] nvarchar(max) null,
    [Year] nvarchar(max) null,
    [Month] nvarchar(max) null,
    [OriDepartment] nvarchar(max) null,
    [OriLocation] nvarchar(max) null,
    [OriAccount] nvarchar(max) null,
    [OriSubAcct] nvarchar(max) null
)
GO

if object_id(N'EmailSchedule') is null
create table [EmailSchedule] (
    [IID] nvarchar(50) not null,
    [Active] int null,
    [ChartIID] nvarchar(50) null,
    [ChartName] nvarchar(max) null,
    [OrderIndex] int null,
    [PivotXMLData] nvarchar(max) null,
    [ScheduleXMLData] nvarchar(max) null,
    [Subject] nvarchar(max) null,
    [UserEmailID] nvarchar(50) null,
    [UserIID] nvarchar(50) null
)
GO

if object_id(N'EmailScheduleRealTime') is null
create table [EmailScheduleRealTime] (
    [ScheduleIID] nvarchar(50) null
)
GO

if object_id(N'EmailScheduleLog') is null
create table [EmailScheduleLog] (
    [ChartIID] nvarchar(50) null,
    [Content] nvarchar(max) null,
    [ErrorMsg] nvarchar(max) null,
    [ExecuteTime] datetime null,
    [Image] nvarchar(max) null,
    [ScheduleID] nvarchar(50) null,
    [ScheduleName] nvarchar(max) null,
    [Succeed] int null,
    [UserEmailIID] nvarchar(50) null,
    [UserIID] nvarchar(50) null
)
GO

if object_id(N'ExportLog') is null
create table [ExportLog] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [ChartName] nvarchar(max) null,
    [ExportPivotInfo] nvarchar(max) null,
    [ExportTime] datetime null,
    [ExportType] int null,
    [FilePath] nvarchar(max) null,
    [UserIID] nvarchar(50) null,
    [UserName] nvarchar(max) null
)
GO

if object_id(N'Comments') is null
create table [Comments] (
    [Comments] nvarchar(max) null,
    [PostedByID] nvarchar(50) null,
    [PostedByName] nvarchar(max) null,
    [PostedOn_Utc] bigint null,
    [RefID] nvarchar(50) null,
    [RefType] nvarchar(max) null
)
GO

if object_id(N'LogoUrlInfo') is null
create table [LogoUrlInfo] (
    [IID] nvarchar(50) not null,
    [IsSingletion] int null,
    [LinkName] nvarchar(max) null,
    [LogoFile] varbinary(max) null,
    [LogoUrl] nvarchar(max) null,
    [OrderIndex] int null,
    [Permissions] nvarchar(max) null,
    [TooltipText] nvarchar(max) null,
    [Url] nvarchar(max) null,
    [WindowName] nvarchar(max) null
)
GO

if object_id(N'ManagementTree') is null
create table [ManagementTree] (
    [IID] nvarchar(50) not null,
    [OrderIndex] int null,
    [PID] nvarchar(50) null,
    [Text] nvarchar(max) null,
    [Url] nvarchar(max) null
)
GO

if object_id(N'ResourceData') is null
create table [ResourceData] (
    [Data] varbinary(max) null,
    [name] nvarchar(200) null,
    [Description] nvarchar(max) null
)
GO

if object_id(N'StyleCatalog') is null
create table [StyleCatalog] (
    [IID] nvarchar(50) not null,
    [StyleName] nvarchar(max) null,
    [LanguageMap] nvarchar(max) null,
    [Description] nvarchar(max) null
)
GO

if object_id(N'StyleObject') is null
create table [StyleObject] (
    [IID] nvarchar(50) not null,
    [CatalogIID] nvarchar(50) null,
    [FIID] nvarchar(50) null,
    [ObjectName] nvarchar(max) null
)
GO

if object_id(N'StyleValue') is null
create table [StyleValue] (
    [IID] nvarchar(50) not null,
    [ObjectIID] nvarchar(50) null,
    [SValue] nvarchar(max) null,
    [CatalogIID] nvarchar(50) null,
    [SKey] nvarchar(max) null
)
GO

if object_id(N'SystemFavorite') is null
create table [SystemFavorite] (
    [FavoriteName] nvarchar(max) null,
    [IcoURL] nvarchar(max) null,
    [ParamString] nvarchar(max) null,
    [SystemName] nvarchar(max) null,
    [URL] nvarchar(max) null
)
GO
