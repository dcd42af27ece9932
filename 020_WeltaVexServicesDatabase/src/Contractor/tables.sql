-- Contractor database: the tables that the site's own SQL (018_WeltaVexContractor) reads and writes.

if object_id(N'SYSPARAMS') is null
create table SYSPARAMS
(
	PARAMNAME nvarchar(100) not null primary key,
	PARAMVALUE nvarchar(max) null,
	BINCONTENT varbinary(max) null
)
GO

if object_id(N'REFRESHLOG') is null
create table REFRESHLOG
(
	USERIID nvarchar(50) null,
	HOSTADDRESS nvarchar(200) null,
	OBJNAME nvarchar(200) null,
	REFRESHTYPE nvarchar(100) null,
	REFRESHTIME_UTC datetime null
)
GO

if object_id(N'USERS') is null
create table USERS
(
	USERIID nvarchar(50) not null primary key,
	USERID nvarchar(100) null,
	USERNAME nvarchar(200) null,
	USERTYPE int null,
	EMAIL nvarchar(200) null,
	ACTIVE int null,
	MOBILE nvarchar(50) null,
	BUSINESSPHONE nvarchar(50) null,
	NOTES nvarchar(max) null,
	CONTACTTYPE int null,
	DELETED int null,
	SITETITLESTYLEID int null
)
GO

if object_id(N'USERSPARAM') is null
create table USERSPARAM
(
	USERIID nvarchar(50) not null,
	PARAMNAME nvarchar(100) not null,
	PARAMVALUE nvarchar(max) null,
	BINCONTENT varbinary(max) null,
	constraint PK_USERSPARAM primary key (USERIID, PARAMNAME)
)
GO

if object_id(N'USERGROUPS') is null
create table USERGROUPS
(
	GROUPID nvarchar(50) not null primary key,
	GROUPNAME nvarchar(200) null,
	NOTES nvarchar(max) null
)
GO

if object_id(N'USERGROUPMAP') is null
create table USERGROUPMAP
(
	GROUPID nvarchar(50) not null,
	USERIID nvarchar(50) not null,
	constraint PK_USERGROUPMAP primary key (GROUPID, USERIID)
)
GO

-- USERIID holds a user's IID or a user group's GROUPID.
if object_id(N'USERTOCONTRACTOR') is null
create table USERTOCONTRACTOR
(
	CONTRACTORID nvarchar(50) not null,
	USERIID nvarchar(50) not null,
	constraint PK_USERTOCONTRACTOR primary key (CONTRACTORID, USERIID)
)
GO

if object_id(N'USERMACHINEMAP') is null
create table USERMACHINEMAP
(
	USERIID nvarchar(50) not null,
	MACHINEID bigint not null,
	constraint PK_USERMACHINEMAP primary key (USERIID, MACHINEID)
)
GO

if object_id(N'USERMACHINEGROUPMAP') is null
create table USERMACHINEGROUPMAP
(
	USERIID nvarchar(50) not null,
	GROUPID nvarchar(50) not null,
	constraint PK_USERMACHINEGROUPMAP primary key (USERIID, GROUPID)
)
GO

if object_id(N'USERMACHINETYPEMAP') is null
create table USERMACHINETYPEMAP
(
	USERIID nvarchar(50) not null,
	TYPEID int not null,
	constraint PK_USERMACHINETYPEMAP primary key (USERIID, TYPEID)
)
GO

if object_id(N'SECURITYNAVNODE') is null
create table SECURITYNAVNODE
(
	NODEID nvarchar(50) not null primary key,
	TITLE nvarchar(200) null,
	ICONPATH nvarchar(500) null,
	TARGETURL nvarchar(500) null,
	SITETYPE nvarchar(50) null,
	ORDERINDEX int null
)
GO

if object_id(N'SITETITLESTYLE') is null
create table SITETITLESTYLE
(
	STYLEID int identity(1,1) not null primary key,
	CONTRACTORLOGO varbinary(max) null,
	DEALERLOGO varbinary(max) null,
	DEFAULTLOCATIONLOGO varbinary(max) null,
	SITEHEADERNOTE nvarchar(max) null
)
GO

if object_id(N'CONTACT') is null
create table CONTACT
(
	CONTACTID nvarchar(50) not null primary key,
	CONTACTNAME nvarchar(200) null,
	USERIID nvarchar(50) null,
	NOTES nvarchar(max) null,
	CONTACTTYPE nvarchar(50) null,
	EMAILADDRESS nvarchar(500) null,
	TEXTADDRESS nvarchar(500) null,
	ADDEDBY nvarchar(50) null,
	ADDEDON datetime null,
	LASTUPDATEDBY nvarchar(50) null,
	LASTUPDATEDON datetime null,
	RECVER int null
)
GO

-- Links of type 'MachineContact' (contact to machine) and 'ContactJobsite' (contact to job site).
if object_id(N'RELATIONSHIP') is null
create table RELATIONSHIP
(
	RELATIONSHIPID nvarchar(50) not null primary key,
	RELATIONSHIPTYPEID nvarchar(50) not null,
	CONTRACTORID nvarchar(50) null,
	PRIMARYID nvarchar(50) not null,
	RELATEDID nvarchar(50) not null,
	ADDEDON datetime null,
	REMOVED int not null default (0),
	REMOVEDON datetime null
)
GO

if object_id(N'MACHINES') is null
create table MACHINES
(
	MACHINEID bigint not null primary key,
	MACHINENAME nvarchar(200) null,
	MACHINENAME2 nvarchar(200) null,
	MAKEID int null,
	MODELID int null,
	TYPEID int null,
	MACHINEICONID int null,
	DEVICEID int null,
	VIN nvarchar(100) null,
	MAKEYEAR int null,
	NOTES nvarchar(max) null,
	STATUS int null,
	CONTRACTORID nvarchar(50) null,
	DEALERID nvarchar(50) null,
	UID nvarchar(50) null,
	ADDEDON datetime null,
	ADDEDBY nvarchar(50) null,
	CUR_LONGITUDE float null,
	CUR_LATITUDE float null,
	LOCDATE_UTC datetime null,
	ENGINEHOURS float null,
	HOURSDATE_UTC datetime null,
	DATASOURCE nvarchar(50) null,
	HIDE int null,
	FUEL_CONSUMED float null,
	FUEL_UNITS nvarchar(50) null,
	FUEL_DATE datetime null,
	ODOMETER float null,
	ODODATE_UTC datetime null,
	ODOMETERUOM nvarchar(50) null,
	FUELCOST float null,
	FUELCOSTUOM nvarchar(50) null,
	MACHINERATE float null,
	WORKTYPE nvarchar(100) null,
	RETIREMENTHOURS float null,
	RETIREMENTODO float null,
	ALTITUDE float null,
	ALTITUDEUNITS nvarchar(50) null,
	IDLEHOURSUTC datetime null,
	IDLEHOURS float null,
	LOADCOUNTUTC datetime null,
	LOADCOUNT float null,
	PAYLOADTOTALUTC datetime null,
	PAYLOADTOTAL float null,
	PAYLOADTOTALUNITS nvarchar(50) null,
	DEFREMAININGUTC datetime null,
	DEFREMAINING float null,
	FUELREMAININGUTC datetime null,
	FUELREMAININGPERCENT float null,
	ONROAD int null,
	LEASESTART datetime null,
	LEASEEND datetime null,
	LEASEHOURS float null,
	UNDERCARRIAGEHOURS float null,
	ODOSTART2 float null,
	ISDELETED int null,
	DELETEDDATE datetime null,
	ODOSTART2DATASOURCE nvarchar(50) null,
	LOCDATASOURCE nvarchar(50) null,
	HOURSDATASOURCE nvarchar(50) null,
	FUELDATASOURCE nvarchar(50) null,
	AQUISITIONTYPE nvarchar(50) null,
	ICONFILENAME nvarchar(200) null,
	ICONDATA varbinary(max) null,
	STARTINGENGINEHOURS float null,
	DISTANCECALCBY nvarchar(50) null,
	TELEMATICSENABLED int null,
	COSTCENTER nvarchar(100) null,
	EQCLASS nvarchar(100) null,
	DESCRIPTION nvarchar(max) null
)
GO

if object_id(N'MACHINE_TYPE') is null
create table MACHINE_TYPE
(
	TYPEID int not null primary key,
	TYPENAME nvarchar(200) null
)
GO

if object_id(N'MACHINEGROUPS') is null
create table MACHINEGROUPS
(
	GROUPID nvarchar(50) not null primary key,
	GROUPNAME nvarchar(200) null,
	DESCRIPTION nvarchar(max) null,
	CODE nvarchar(100) null
)
GO

if object_id(N'MACHINEGROUPMAP') is null
create table MACHINEGROUPMAP
(
	GROUPID nvarchar(50) not null,
	MACHINEID bigint not null,
	constraint PK_MACHINEGROUPMAP primary key (GROUPID, MACHINEID)
)
GO

if object_id(N'JOBSITES') is null
create table JOBSITES
(
	JOBSITEID bigint not null primary key,
	JOBSITENAME nvarchar(200) null,
	LATITUDE float null,
	LONGITUDE float null,
	RADIUS float null,
	RADUIS_UOM nvarchar(50) null,
	CONTRACTORID nvarchar(50) null,
	COLOR nvarchar(50) null,
	NOTES nvarchar(max) null,
	STARTDATE datetime null,
	ENDDATE datetime null,
	POLYGON nvarchar(max) null,
	BASEONMACHINEID bigint null,
	ISDELETED int null
)
GO

if object_id(N'JOBSITEMACHINES') is null
create table JOBSITEMACHINES
(
	JOBSITEID bigint not null,
	MACHINEID bigint not null,
	VIN nvarchar(100) null,
	ADDEDON datetime null,
	ONSITE int null,
	constraint PK_JOBSITEMACHINES primary key (JOBSITEID, MACHINEID)
)
GO

if object_id(N'JOBSITELIMITSUBSCRIBE') is null
create table JOBSITELIMITSUBSCRIBE
(
	JOBSITELIMITID bigint not null,
	CONTACTID nvarchar(50) not null,
	constraint PK_JOBSITELIMITSUBSCRIBE primary key (JOBSITELIMITID, CONTACTID)
)
GO

-- An upload has no REFID until it is linked to its record (SOURCE names the kind of record).
if object_id(N'ATTACHES') is null
create table ATTACHES
(
	ATTACHID nvarchar(50) not null primary key,
	FILENAME nvarchar(500) null,
	ATTACHDATA varbinary(max) null,
	REFID nvarchar(50) null,
	SOURCE nvarchar(50) null,
	ADDEDBY nvarchar(200) null,
	ADDEDON_UTC datetime null,
	DELETED int null
)
GO

if object_id(N'ALERTS') is null
create table ALERTS
(
	ALERTID bigint identity(1,1) not null primary key,
	ALERTTYPE nvarchar(100) null,
	ALERTTITLE nvarchar(500) null,
	ALERTDESC nvarchar(max) null,
	ALERTTIME_UTC datetime null,
	MACHINEID bigint null,
	VIN nvarchar(100) null,
	MACHINENAME nvarchar(200) null,
	ENGINGHOURS float null,
	PMTYPE nvarchar(50) null,
	ACKNOWLEDGED int null,
	ACKNOWLEDGEDBY nvarchar(50) null,
	ACKNOWLEDGMENTCOMMENT nvarchar(max) null,
	ACKNOWLEDGEDDATE_UTC datetime null,
	COMPLETED int null,
	COMPLETEDBY nvarchar(50) null,
	COMPLETEDDATE_UTC datetime null
)
GO

if object_id(N'PM_ALERTS') is null
create table PM_ALERTS
(
	LOGID nvarchar(50) not null primary key,
	ALERTID bigint null,
	MACHINEID bigint null,
	PMINTERVALID nvarchar(50) null,
	ALERTTIME_UTC datetime null
)
GO

if object_id(N'PM_INTERAVLS') is null
create table PM_INTERAVLS
(
	PMINTERVALID nvarchar(50) not null primary key,
	SERVICEDESCRIPTION nvarchar(max) null
)
GO

if object_id(N'WORKORDER') is null
create table WORKORDER
(
	WORKORDERID bigint not null primary key,
	MACHINEID bigint null,
	STATUS nvarchar(50) null,
	ASSIGNEDTO nvarchar(50) null,
	LOCATION nvarchar(200) null,
	DEPARTMENT nvarchar(200) null,
	ADVISOR nvarchar(200) null,
	DELETED int null
)
GO

if object_id(N'WORKORDER_ALERTS') is null
create table WORKORDER_ALERTS
(
	WORKORDERID bigint not null,
	ALERTID bigint not null,
	ADDEDON_UTC datetime null,
	constraint PK_WORKORDER_ALERTS primary key (WORKORDERID, ALERTID)
)
GO

if object_id(N'MAINTENANCELOG') is null
create table MAINTENANCELOG
(
	MAINTENANCEID nvarchar(50) not null primary key,
	MACHINEID bigint null,
	MAINTENANCEDATE datetime null,
	MAINTENANCEHOURS float null,
	ODOMETER float null,
	ODOMETERUOM nvarchar(50) null,
	LOGTYPE nvarchar(50) null,
	NOTES nvarchar(max) null,
	ALERTID bigint null,
	COST float null,
	INVOICENUMBER nvarchar(100) null,
	COMPLETED int null,
	COMPLETEDBY nvarchar(50) null,
	COMPLETEDBYUSERNAME nvarchar(200) null,
	COMPLETEDDATE_UTC datetime null,
	ADDEDBY nvarchar(50) null,
	ADDEDON datetime null,
	LASTUPDATEDBY nvarchar(50) null,
	LASTUPDATEDON datetime null
)
GO
