-- Admin database: nothing in this program reads or writes this database; only the table that the creator keeps
-- its version in (SYSPARAMS, see DatabaseObjectsCreator) is made here.

if object_id(N'SYSPARAMS') is null
create table SYSPARAMS
(
	PARAMNAME nvarchar(100) not null primary key,
	PARAMVALUE nvarchar(max) null,
	BINCONTENT varbinary(max) null
)
GO
