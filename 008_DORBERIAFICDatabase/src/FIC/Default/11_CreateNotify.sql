-- The change-message table NotifyManager reads (id, val) and appends to ("insert msg(val) ...; select @@identity").
if object_id(N'msg') is null
create table msg (
    id bigint identity(1,1) not null primary key,
    val nvarchar(max) null
)
GO
