-- Chart classes: the IIDs of ChartClassDefines, the class each IID is read back as (FICQueryService.DeserializeChartStructure),
-- the class name of ChartClassDefines; ChartItemFactory.Create loads FullClassName from AssemblyName.
if not exists (select 1 from ChartClass where IID = 'A570F4BD-79A9-488B-8D26-7D3871061718')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('A570F4BD-79A9-488B-8D26-7D3871061718', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.Grid2D', N'Grid')
GO
if not exists (select 1 from ChartClass where IID = '10FDC141-4F5E-4EA8-AD69-1D1040CD3A5F')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('10FDC141-4F5E-4EA8-AD69-1D1040CD3A5F', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.Grid3D', N'Grid3D')
GO
if not exists (select 1 from ChartClass where IID = '0C0D543E-C659-4E9F-B408-CE9392A495AD')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('0C0D543E-C659-4E9F-B408-CE9392A495AD', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.List', N'List')
GO
if not exists (select 1 from ChartClass where IID = 'A43A7DC9-F8F3-4202-84F8-34B3239960CC')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('A43A7DC9-F8F3-4202-84F8-34B3239960CC', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.RSS', N'RSS')
GO
if not exists (select 1 from ChartClass where IID = '1A810091-A69B-4FD0-9A4C-5D57AF7EBE7F')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('1A810091-A69B-4FD0-9A4C-5D57AF7EBE7F', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.Video', N'Video')
GO
if not exists (select 1 from ChartClass where IID = '2CA6E0D1-D675-4A2C-8BEF-325CFCD674BB')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('2CA6E0D1-D675-4A2C-8BEF-325CFCD674BB', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.Stock', N'Stock')
GO
if not exists (select 1 from ChartClass where IID = 'FBA92B54-E4A1-4CED-8C71-72BA307909C5')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('FBA92B54-E4A1-4CED-8C71-72BA307909C5', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.Favorites', N'Favorites')
GO
if not exists (select 1 from ChartClass where IID = 'DD84F196-0028-4E38-A36D-27C214F65C53')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('DD84F196-0028-4E38-A36D-27C214F65C53', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.Alert', N'Alert')
GO
if not exists (select 1 from ChartClass where IID = '2F9F6C14-FA70-4F31-8BAB-01A32933EFCE')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('2F9F6C14-FA70-4F31-8BAB-01A32933EFCE', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.Column2D', N'Column')
GO
if not exists (select 1 from ChartClass where IID = '228D7392-9BE7-4D22-87A0-61444B48F7D2')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('228D7392-9BE7-4D22-87A0-61444B48F7D2', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.Column3D', N'Column3D')
GO
if not exists (select 1 from ChartClass where IID = '2EF390CC-AB7A-402B-8624-6B38ECCC1440')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('2EF390CC-AB7A-402B-8624-6B38ECCC1440', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.Bar2D', N'Bar')
GO
if not exists (select 1 from ChartClass where IID = 'F7233BA2-B13C-4062-9E68-F2AE102B2ED2')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('F7233BA2-B13C-4062-9E68-F2AE102B2ED2', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.Bar3D', N'Bar3D')
GO
if not exists (select 1 from ChartClass where IID = '04941378-D5B2-462A-8A5F-C92BC344F1F1')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('04941378-D5B2-462A-8A5F-C92BC344F1F1', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.Line2D', N'Line')
GO
if not exists (select 1 from ChartClass where IID = '9A6CBBEA-9108-4FC1-9A2E-1411139F41CF')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('9A6CBBEA-9108-4FC1-9A2E-1411139F41CF', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.Line3D', N'Line3D')
GO
if not exists (select 1 from ChartClass where IID = '2254A334-3C12-4F1C-A12C-82FADA556BA4')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('2254A334-3C12-4F1C-A12C-82FADA556BA4', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.ColumnLine', N'ColumnLine')
GO
if not exists (select 1 from ChartClass where IID = '18923B34-9288-4079-B16A-C04ED1E09A63')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('18923B34-9288-4079-B16A-C04ED1E09A63', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.Pie', N'Pie')
GO
if not exists (select 1 from ChartClass where IID = 'FD555BDE-8BAC-4F89-99CC-09C5D9C11F58')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('FD555BDE-8BAC-4F89-99CC-09C5D9C11F58', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.Gauge', N'Gauge')
GO
if not exists (select 1 from ChartClass where IID = '3E47D021-F7E6-42EC-96E3-C4626C7E176B')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('3E47D021-F7E6-42EC-96E3-C4626C7E176B', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.ScatterPlotChart', N'ScatterPlot')
GO
if not exists (select 1 from ChartClass where IID = 'DFEB1C9A-10A3-4BA3-BAD1-DA5108C703EA')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('DFEB1C9A-10A3-4BA3-BAD1-DA5108C703EA', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.FRPT', N'FRPT')
GO
if not exists (select 1 from ChartClass where IID = '7F8C5164-5960-4A65-9501-3DF88F90F4E5')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('7F8C5164-5960-4A65-9501-3DF88F90F4E5', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.FreeChart', N'FreeChart')
GO
if not exists (select 1 from ChartClass where IID = '6F35DB66-32A8-43AE-8B4E-FB74FC8BA971')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('6F35DB66-32A8-43AE-8B4E-FB74FC8BA971', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.WebForm', N'WebForm')
GO
if not exists (select 1 from ChartClass where IID = '0C71443C-49B5-474D-B1CD-1A53030DEC53')
insert into ChartClass (IID, AssemblyName, FullClassName, ChartClassName) values ('0C71443C-49B5-474D-B1CD-1A53030DEC53', N'FI.FIC.Contracts', N'FI.FIC.Contracts.DataObjects.BLObject.MapView', N'MapView')
GO
