-- DelExpiredMessage: run by the alert managers' purge thread (AlertManager/AlertManagerEx.DeleteExpiredMessage).
-- A MessagePool row is valid for ValidTimeSpan minutes after CreateTime (MessageTypeManager.GetUserMessagePool);
-- expired rows go, with the users' shown states of them.
if exists (select * from sysobjects where name = N'DelExpiredMessage' and xtype = 'P')
drop procedure DelExpiredMessage
GO
create procedure DelExpiredMessage
as
begin
    delete from UserMessageShowState where MessagePoolIID in (select IID from MessagePool where dateadd(minute, ValidTimeSpan, CreateTime) < getdate())
    delete from MessagePool where dateadd(minute, ValidTimeSpan, CreateTime) < getdate()
end
GO
