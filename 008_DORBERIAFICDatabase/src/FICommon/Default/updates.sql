-- The common database's settings table, which FICommonDbInitializer.SetSystemParams writes (ParamName, ParamValue).
if not exists (select * from sysobjects where name = N'SysParams' and xtype = 'U')
create table SysParams (
    ParamName nvarchar(100) not null primary key,
    ParamValue nvarchar(max) null
)
GO
