-- Procedures that assign machines to job sites and take them off.

if exists (select * from sysobjects where name = N'pro_removejobsitemachines' and xtype = 'P')
drop procedure pro_removejobsitemachines
GO

-- Takes a machine off a job site (JobSitesManagement.AddMachinesToJobSite calls it with the time,
-- four nulls and the reason "ManualRemove"; the four nulls are not used here).
create procedure pro_removejobsitemachines
	@machineid bigint,
	@jobsiteid bigint,
	@removedon_utc datetime = null,
	@arg4 nvarchar(100) = null,
	@arg5 nvarchar(100) = null,
	@arg6 nvarchar(100) = null,
	@arg7 nvarchar(100) = null,
	@reason nvarchar(100) = null
as
begin
	delete from JOBSITEMACHINES where JOBSITEID = @jobsiteid and MACHINEID = @machineid
end
GO
