-- Message/alert tables of the FIC system database (AlertProductor, MessageTypeManager, subscriptions). Re-run safe.

if object_id(N'MessageType') is null
create table [MessageType] (
    [IID] nvarchar(50) not null,
    [CategoryID] nvarchar(50) null,
    [CreateTime] datetime null,
    [Creater] nvarchar(max) null,
    [DataTableID] nvarchar(50) null,
    [Description] nvarchar(max) null,
    [ISACTIVE] int null,
    [IsPublic] int null,
    [IsShare] int null,
    [LASTREFRESHTIME] datetime null,
    [MessageTypeName] nvarchar(max) null,
    [ModifyTime] datetime null,
    [ModifyUser] nvarchar(max) null,
    [RefreshTimeSpan] int null,
    [PublishType] int null,
    [SecretType] int null,
    [ConnectionString] nvarchar(max) null,
    [DataTableSQL] nvarchar(max) null
)
GO

if object_id(N'MessageParams') is null
create table [MessageParams] (
    [Format] nvarchar(max) null,
    [MessageID] nvarchar(50) null,
    [ParamField] nvarchar(max) null,
    [Paramname] nvarchar(max) null,
    [ShowIDValue] int null,
    [UseDataSource] int null
)
GO

if object_id(N'Messagekey') is null
create table [Messagekey] (
    [DataType] int null,
    [FieldName] nvarchar(max) null,
    [MessageID] nvarchar(50) null
)
GO

if object_id(N'MessageFilter') is null
create table [MessageFilter] (
    [MessageIID] nvarchar(50) null,
    [PluginIID] nvarchar(50) null,
    [UserIID] nvarchar(50) null
)
GO

if object_id(N'MessagePool') is null
create table [MessagePool] (
    [IID] nvarchar(50) not null,
    [CreateTime] datetime null,
    [MessageContent] nvarchar(max) null,
    [MessageID] nvarchar(50) null,
    [MessageKey] nvarchar(max) null,
    [RowData] nvarchar(max) null,
    [ValidTimeSpan] int null
)
GO

if object_id(N'MessageData') is null
create table [MessageData] (
    [IID] nvarchar(50) not null,
    [FieldName] nvarchar(max) null,
    [FieldValue] nvarchar(max) null,
    [MessageID] nvarchar(50) null
)
GO

if object_id(N'SubscribeMessage') is null
create table [SubscribeMessage] (
    [IID] nvarchar(50) not null,
    [ChartIID] nvarchar(50) null,
    [MessageIID] nvarchar(50) null,
    [ChartID] nvarchar(50) null,
    [MessageID] nvarchar(50) null
)
GO

if object_id(N'UserMessageEmail') is null
create table [UserMessageEmail] (
    [IID] nvarchar(50) not null,
    [UserIID] nvarchar(50) null,
    [UserEmailIID] nvarchar(50) null,
    [UserTextIID] nvarchar(50) null,
    [MessageID] nvarchar(50) null,
    [Email] nvarchar(max) null,
    [TextMessage] nvarchar(max) null,
    [UserEmailID] nvarchar(50) null,
    [UserID] nvarchar(50) null
)
GO

if object_id(N'UserMessageShowState') is null
create table [UserMessageShowState] (
    [MessagePoolIID] nvarchar(50) null,
    [ShowState] int null,
    [UserIID] nvarchar(50) null
)
GO
