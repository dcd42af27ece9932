-- The extension database's tables (FICParams.FICExtDbConnectionString).
-- Local cache records (CacheDataTableHelper; it also creates the table on first use).
if not exists (select * from sysobjects where name = N'FICLOCALCACHEOBJECT' and xtype = 'U')
create table FICLOCALCACHEOBJECT (
    DataTableIID varchar(50) not null primary key,
    DataTableName nvarchar(100) not null,
    CacheDataTableName nvarchar(100) not null,
    CREATETIME datetime null,
    EXPIRATION datetime null
)
GO
-- Cached chart objects (SubscribeCacheManager; it also creates the table at start).
if not exists (select * from sysobjects where name = N'OBJECTCACHE' and xtype = 'U')
create table OBJECTCACHE (
    TOKEN nvarchar(150) not null primary key,
    CREATETIME datetime null default (getdate()),
    CHARTIID uniqueidentifier null,
    DATATABLEIID uniqueidentifier null,
    LASTACCESSTIME datetime null default (getdate()),
    EXPIRATION datetime not null,
    REFNUM int null default (1),
    DATA varbinary(max) null
)
GO
-- Scans written by FIEquipService.WriteScanLog.
if not exists (select * from sysobjects where name = N'ScanLog' and xtype = 'U')
create table ScanLog (
    UserIID nvarchar(50) null,
    UserID nvarchar(100) null,
    Vin nvarchar(100) null,
    Latitude nvarchar(50) null,
    Longitude nvarchar(50) null,
    LogTime datetime null
)
GO
