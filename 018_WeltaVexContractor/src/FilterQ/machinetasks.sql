-- The machine tasks database (the appSetting JRE_WeltaVexDb) that FilterQManagememt reads and writes:
-- MACHINETASKS (the site's copy of each task, with what the users edit), MACHINETASKS_HISTORY (a copy
-- of a task's row before each save) and ORGANIZATION (which contractor site an organization is);
-- MAINTENANCETASKS is the maintenance system's side: the tasks as it records them, which the views
-- vwMACHINETASKSNOTIFICATION and vwMACHINETASKS give and ChangeViewToTable copies into MACHINETASKS.

if object_id(N'MAINTENANCETASKS') is null
create table MAINTENANCETASKS
(
	TASKID uniqueidentifier not null primary key,
	MACHINEID uniqueidentifier null,
	MACHINETASKTYPEID int null,
	TASKDESCRIPTION nvarchar(500) null,
	TASKCOMPLETE int null,
	CUSTOMERPO nvarchar(100) null,
	PRIORITY nvarchar(50) null,
	SHIPNOTES nvarchar(max) null,
	CURRENT_JOB nvarchar(200) null,
	JOBCONTACT nvarchar(200) null,
	JOBCONTACTNUMBER nvarchar(50) null,
	JOBMAILSHIPADDRESS1 nvarchar(200) null,
	JOBMAILSHIPADDRESS2 nvarchar(200) null,
	JOBMAILSHIPADDRESSCITY nvarchar(100) null,
	JOBMAILSHIPADDRESSSTATE nvarchar(50) null,
	JOBMAILSHIPADDRESSZIP nvarchar(20) null,
	ORGANIZATIONMACHINECODE nvarchar(100) null,
	MANUFACTURERMAKE nvarchar(100) null,
	MODEL nvarchar(100) null,
	SN nvarchar(100) null,
	CUMULATIVE_HOURS float null,
	MACHINETASKHOURCHECK int null,
	DIFFTOSERVICE float null,
	ESTSERVICENEEDEDBY datetime null,
	ESTSHIPDATE datetime null,
	ORGID int null,
	ORGANIZATIONNAME nvarchar(200) null
)
GO

if object_id(N'ORGANIZATION') is null
create table ORGANIZATION
(
	ORGID int not null primary key,
	CONTRACTORSITEID nvarchar(50) null
)
GO

if object_id(N'MACHINETASKS') is null
create table MACHINETASKS
(
	TASKID uniqueidentifier not null primary key,
	MACHINEID uniqueidentifier null,
	MACHINETASKTYPEID int null,
	TASKDESCRIPTION nvarchar(500) null,
	TASKDATE datetime null,
	TASKCOMPLETE int null,
	NOTIFICATIONSENT int null,
	TASKCOMPLETEDATE datetime null,
	LASTUPDATEDATE datetime null,
	CUSTOMERPO nvarchar(100) null,
	PRIORITY nvarchar(50) null,
	SHIPDATE datetime null,
	SHIPNOTES nvarchar(max) null,
	ALTERNATIVESHIPCONTACT nvarchar(200) null,
	OVERRIDEJOBID nvarchar(50) null,
	ALTERNATEMAILSHIPADDRESS1 nvarchar(200) null,
	ALTERNATEMAILSHIPADDRESS2 nvarchar(200) null,
	ALTERNATEMAILSHIPADDRESSSTATE nvarchar(50) null,
	ALTERNATEMAILSHIPADDRESSZIP nvarchar(20) null,
	ALTERNATEMAILSHIPADDRESSCITY nvarchar(100) null,
	APPROVEDBY nvarchar(50) null,
	CUSTOMERWO nvarchar(100) null,
	ALTERNATESHIPCONTACTNUMBER nvarchar(50) null,
	REQUESTDEALERTOSERVICE int null,
	SHIPTRACKINGNO nvarchar(100) null,
	SHIPTRACKINGSTATUS nvarchar(100) null,
	UPSTRACKINGNUMBER nvarchar(100) null,
	REQUESTJRETOSERVICE int null,
	CURRENT_JOB nvarchar(200) null,
	JOBCONTACT nvarchar(200) null,
	JOBCONTACTNUMBER nvarchar(50) null,
	JOBMAILSHIPADDRESS1 nvarchar(200) null,
	JOBMAILSHIPADDRESS2 nvarchar(200) null,
	JOBMAILSHIPADDRESSCITY nvarchar(100) null,
	JOBMAILSHIPADDRESSSTATE nvarchar(50) null,
	JOBMAILSHIPADDRESSZIP nvarchar(20) null,
	ORGANIZATIONMACHINECODE nvarchar(100) null,
	MANUFACTURERMAKE nvarchar(100) null,
	MODEL nvarchar(100) null,
	SN nvarchar(100) null,
	CUMULATIVE_HOURS float null,
	MACHINETASKHOURCHECK int null,
	DIFFTOSERVICE float null,
	ESTSERVICENEEDEDBY datetime null,
	ESTSHIPDATE datetime null,
	LASTUPDATEDON datetime null,
	LASTUPDATEDBY nvarchar(50) null,
	RECVER int null,
	APPROVEDDATETIME datetime null,
	TASKCOMPLETEDHOURS float null,
	ORGID int null,
	ORGANIZATIONNAME nvarchar(200) null,
	DATALOADEDFROMVIEW int null,
	ALTJOB nvarchar(200) null,
	ALTJOBSITECONTACT nvarchar(200) null
)
GO

if object_id(N'MACHINETASKS_HISTORY') is null
create table MACHINETASKS_HISTORY
(
	TASKID uniqueidentifier not null,
	MACHINEID uniqueidentifier null,
	MACHINETASKTYPEID int null,
	TASKDESCRIPTION nvarchar(500) null,
	TASKDATE datetime null,
	TASKCOMPLETE int null,
	NOTIFICATIONSENT int null,
	TASKCOMPLETEDATE datetime null,
	LASTUPDATEDATE datetime null,
	CUSTOMERPO nvarchar(100) null,
	PRIORITY nvarchar(50) null,
	SHIPDATE datetime null,
	SHIPNOTES nvarchar(max) null,
	ALTERNATIVESHIPCONTACT nvarchar(200) null,
	OVERRIDEJOBID nvarchar(50) null,
	ALTERNATEMAILSHIPADDRESS1 nvarchar(200) null,
	ALTERNATEMAILSHIPADDRESS2 nvarchar(200) null,
	ALTERNATEMAILSHIPADDRESSSTATE nvarchar(50) null,
	ALTERNATEMAILSHIPADDRESSZIP nvarchar(20) null,
	ALTERNATEMAILSHIPADDRESSCITY nvarchar(100) null,
	APPROVEDBY nvarchar(50) null,
	CUSTOMERWO nvarchar(100) null,
	ALTERNATESHIPCONTACTNUMBER nvarchar(50) null,
	REQUESTDEALERTOSERVICE int null,
	SHIPTRACKINGNO nvarchar(100) null,
	SHIPTRACKINGSTATUS nvarchar(100) null,
	UPSTRACKINGNUMBER nvarchar(100) null,
	REQUESTJRETOSERVICE int null,
	CURRENT_JOB nvarchar(200) null,
	JOBCONTACT nvarchar(200) null,
	JOBCONTACTNUMBER nvarchar(50) null,
	JOBMAILSHIPADDRESS1 nvarchar(200) null,
	JOBMAILSHIPADDRESS2 nvarchar(200) null,
	JOBMAILSHIPADDRESSCITY nvarchar(100) null,
	JOBMAILSHIPADDRESSSTATE nvarchar(50) null,
	JOBMAILSHIPADDRESSZIP nvarchar(20) null,
	ORGANIZATIONMACHINECODE nvarchar(100) null,
	MANUFACTURERMAKE nvarchar(100) null,
	MODEL nvarchar(100) null,
	SN nvarchar(100) null,
	CUMULATIVE_HOURS float null,
	MACHINETASKHOURCHECK int null,
	DIFFTOSERVICE float null,
	ESTSERVICENEEDEDBY datetime null,
	ESTSHIPDATE datetime null,
	LASTUPDATEDON datetime null,
	LASTUPDATEDBY nvarchar(50) null,
	RECVER int null,
	APPROVEDDATETIME datetime null,
	INSERTDATE datetime null,
	TASKCOMPLETEDHOURS float null,
	ORGID int null,
	ORGANIZATIONNAME nvarchar(200) null,
	DATALOADEDFROMVIEW int null,
	ALTJOB nvarchar(200) null,
	ALTJOBSITECONTACT nvarchar(200) null
)
GO

if object_id(N'vwMACHINETASKSNOTIFICATION') is not null
drop view vwMACHINETASKSNOTIFICATION
GO

-- The maintenance system's tasks with what a notification of them shows.
create view vwMACHINETASKSNOTIFICATION
as
select TASKID,MACHINEID,TASKDESCRIPTION,TASKCOMPLETE,CUSTOMERPO,PRIORITY,SHIPNOTES,CURRENT_JOB,JOBCONTACT,JOBCONTACTNUMBER,
	JOBMAILSHIPADDRESS1,JOBMAILSHIPADDRESS2,JOBMAILSHIPADDRESSCITY,JOBMAILSHIPADDRESSSTATE,JOBMAILSHIPADDRESSZIP,ORGANIZATIONMACHINECODE,
	MANUFACTURERMAKE,MODEL,SN,CUMULATIVE_HOURS,MACHINETASKHOURCHECK,DIFFTOSERVICE,ESTSERVICENEEDEDBY,ESTSHIPDATE,ORGID,ORGANIZATIONNAME
from MAINTENANCETASKS
GO

if object_id(N'vwMACHINETASKS') is not null
drop view vwMACHINETASKS
GO

-- The maintenance system's tasks with their task type.
create view vwMACHINETASKS
as
select TASKID,MACHINETASKTYPEID from MAINTENANCETASKS
GO
