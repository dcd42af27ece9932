-- The Security page's navigation nodes (read by AppModulesManagement.GetSecurityNavigateItems),
-- the same items as the Security menu that NavigateItem.GetSecurityNavigateItems builds.
delete from SECURITYNAVNODE
GO
insert into SECURITYNAVNODE (NODEID, TITLE, ICONPATH, TARGETURL, SITETYPE, ORDERINDEX) values (N'nav_users', N'Users', N'img/users.png', N'UserManage.aspx', N'All', 1)
insert into SECURITYNAVNODE (NODEID, TITLE, ICONPATH, TARGETURL, SITETYPE, ORDERINDEX) values (N'nav_user_group', N'User Group', N'img/usergroup.png', N'UserGroup.aspx', N'All', 2)
insert into SECURITYNAVNODE (NODEID, TITLE, ICONPATH, TARGETURL, SITETYPE, ORDERINDEX) values (N'nav_dts', N'DataTable Permission', N'', N'../fic/fic/Management/DataTablePermission.aspx', N'All', 3)
insert into SECURITYNAVNODE (NODEID, TITLE, ICONPATH, TARGETURL, SITETYPE, ORDERINDEX) values (N'nav_filters', N'Dashboard Filters', N'img/filters.png', N'../fic/fic/Management/FiltersManagement.aspx', N'All', 4)
insert into SECURITYNAVNODE (NODEID, TITLE, ICONPATH, TARGETURL, SITETYPE, ORDERINDEX) values (N'nav_usertocontractor', N'User To Contractor', N'img/contractor.png', N'UserToContractorPage.aspx', N'Dealer', 5)
insert into SECURITYNAVNODE (NODEID, TITLE, ICONPATH, TARGETURL, SITETYPE, ORDERINDEX) values (N'nav_curfew', N'Curfew Configuration', N'img/curfew.png', N'CurfewManage.aspx', N'All', 6)
insert into SECURITYNAVNODE (NODEID, TITLE, ICONPATH, TARGETURL, SITETYPE, ORDERINDEX) values (N'nav_curfewmt', N'Curfew Movement Tolerance', N'img/curfewmovementtolerance.png', N'CurfewMovementTolerance.aspx', N'All', 7)
GO
