-- Report database: the program's own SQL neither reads nor writes it (FIC is only given its connection
-- string, as "FleetView Report"); only the table that the creator keeps its version in (SYSPARAMS) is made here.

if object_id(N'SYSPARAMS') is null
create table SYSPARAMS
(
	PARAMNAME nvarchar(100) not null primary key,
	PARAMVALUE nvarchar(max) null,
	BINCONTENT varbinary(max) null
)
GO
