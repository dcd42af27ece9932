-- Master database: nothing in this program reads or writes this database; only the table that the creator keeps
-- its version in (SYS_PARAMS, see MasterDbObjectsCreator) is made here.

if object_id(N'SYS_PARAMS') is null
create table SYS_PARAMS
(
	PARAMNAME nvarchar(100) not null primary key,
	PARAMVALUE nvarchar(max) null,
	BINCONTENT varbinary(max) null
)
GO
