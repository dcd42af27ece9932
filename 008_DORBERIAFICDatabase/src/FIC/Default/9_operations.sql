-- The operations whose rights UserParametersInfo checks by IID (CheckNewEditCharts, CheckNewWorkspace, CheckNewBoard,
-- CheckAccessPublic); UserManagement lists them to grant (FunctionName and Description go through ResManager.GetResourceString).
if not exists (select 1 from Operations where IID = '62EE3749-0D73-4214-B82E-1362CDCAAC1C')
insert into Operations (IID, FunctionName, Description, OrderIndex) values ('62EE3749-0D73-4214-B82E-1362CDCAAC1C', N'New Edit Charts', N'New Edit Charts', 1)
GO
if not exists (select 1 from Operations where IID = '14DBF8C2-49E1-417A-B9A2-02E0737AA1FA')
insert into Operations (IID, FunctionName, Description, OrderIndex) values ('14DBF8C2-49E1-417A-B9A2-02E0737AA1FA', N'New Workspace', N'New Workspace', 2)
GO
if not exists (select 1 from Operations where IID = '52C3988D-24FC-41FD-B0CE-9DF1EE04B3B7')
insert into Operations (IID, FunctionName, Description, OrderIndex) values ('52C3988D-24FC-41FD-B0CE-9DF1EE04B3B7', N'New Board', N'New Board', 3)
GO
if not exists (select 1 from Operations where IID = '8bf99a9f-b5eb-47cb-bbf0-6e7bdd66655f')
insert into Operations (IID, FunctionName, Description, OrderIndex) values ('8bf99a9f-b5eb-47cb-bbf0-6e7bdd66655f', N'Access Public Objects', N'Access Public Objects', 4)
GO
